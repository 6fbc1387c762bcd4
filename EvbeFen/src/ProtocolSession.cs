internal abstract class ProtocolSession
{
	private int maxPending;

	private int pending;

	private readonly IEcuConnection transport;

	private bool isOpen;

	private int readTimeout;

	private int longTimeout;

	protected IEcuConnection Transport => transport;

	protected bool IsOpen
	{
		get
		{
			return isOpen;
		}
		set
		{
			isOpen = value;
		}
	}

	public int ReadTimeout
	{
		get
		{
			return readTimeout;
		}
		set
		{
			readTimeout = value;
		}
	}

	public int LongTimeout
	{
		get
		{
			return longTimeout;
		}
		set
		{
			longTimeout = value;
		}
	}

	public abstract bool IsConnected { get; }

	protected virtual int QueryCapacity(int requested)
	{
		return 0;
	}

	protected virtual bool ValidateFrame(byte[] frame)
	{
		return false;
	}

	protected abstract bool TryTransmit(byte[] frame);

	protected abstract byte[] ReadFrame(int timeout);

	public abstract void Connect();

	public abstract void Disconnect();

	protected ProtocolSession(IEcuConnection connection)
	{
		transport = connection;
		// Defaults in milliseconds: ordinary reads wait 2000, reads after a pending reply wait
		// 6000.
		readTimeout = 2000;
		longTimeout = 6000;
	}

	public RegisterId SendRequest(Request request)
	{
		if (!IsConnected)
		{
			throw new System.Exception(ResourceText.GetString(37109));
		}
		if (TryTransmit(request.ToBytes()))
		{
			// Reg00 means success throughout this class; callers test for it against 0.
			return RegisterId.Reg00;
		}
		return RegisterId.Reg01;
	}

	public void Send(Request request)
	{
		RegisterId status = SendRequest(request);
		if (status != 0)
		{
			throw CreateError(status);
		}
	}

	public RegisterId ReceiveForRequest(out Reply reply, Request request)
	{
		if (!IsConnected)
		{
			throw new System.Exception(ResourceText.GetString(37070));
		}
		int timeout = ReadTimeout;
		// Returns only on a matching reply, a negative reply other than pending, or a read that
		// yields null (Reg01).
		while (true)
		{
			byte[] frame = ReadFrame(timeout);
			if (frame == null)
			{
				reply = null;
				return RegisterId.Reg01;
			}
			// 0x7F (127) as first byte marks a negative reply: service id echoed in byte 1, error
			// code in byte 2. Any other length is reported as Reg02.
			if (frame[0] == 127)
			{
				reply = null;
				if (frame.Length != 3)
				{
					return RegisterId.Reg02;
				}
				RegisterId code = MapErrorCode(frame[2]);
				// Reg36 is the "pending" code: the unit is still working, so keep reading with
				// LongTimeout instead of failing. This repeats for as many pending frames as
				// arrive.
				if (code != RegisterId.Reg36)
				{
					return code;
				}
				timeout = LongTimeout;
				continue;
			}
			bool matches;
			if (request != null)
			{
				// A positive reply carries the request's service id plus 64 (0x40), e.g. request
				// 34 expects first byte 98. Frames that do not match are dropped and the loop
				// reads again with the current timeout.
				matches = frame[0] == request.ServiceId + 64;
			}
			else
			{
				// With no request to match, any positive-reply id (64 and up) is accepted.
				matches = frame[0] >= 64;
			}
			if (matches)
			{
				reply = new Reply(frame);
				return RegisterId.Reg00;
			}
		}
	}

	public RegisterId ReceiveResponse(out Reply reply)
	{
		return ReceiveForRequest(out reply, null);
	}

	public Reply ReceiveOrThrow()
	{
		RegisterId status = ReceiveResponse(out var reply);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return reply;
	}

	public Reply Exchange(Request request)
	{
		Send(request);
		return ReceiveOrThrow();
	}

	public RegisterId SendAndReceive(Request request, out Reply reply)
	{
		RegisterId status = SendRequest(request);
		if (status != 0)
		{
			reply = null;
			return status;
		}
		return ReceiveForRequest(out reply, request);
	}

	public void Pause(int count)
	{
		PauseWithMode(count, ChannelSlot.Primary);
	}

	public virtual void PauseWithMode(int count, ChannelSlot kind)
	{
		if (count < 1)
		{
			throw new System.ArgumentOutOfRangeException(ResourceText.GetString(37023));
		}
		// Pipelined mode starts here (subclasses set IsOpen after this), so it must not be on yet.
		if (IsOpen)
		{
			throw new System.InvalidOperationException(ResourceText.GetString(37000));
		}
		// Capacity is asked for one more slot than the caller's count; the answer is clamped to at
		// most 32 and must be positive.
		int requested = 1 + count;
		maxPending = QueryCapacity(requested);
		if (maxPending <= 0)
		{
			throw new System.NotSupportedException(ResourceText.GetString(36977));
		}
		if (maxPending > 32)
		{
			maxPending = 32;
		}
	}

	/// <summary>
	/// Pipelined mode: a non-null request is counted while fewer than maxPending are outstanding
	/// and yields null; once full, one queued reply is read first and then the new request is
	/// handed on, so the pending count stays the same. A null request drains one reply and needs at
	/// least one outstanding.
	/// </summary>
	public Reply ReceiveBuffered(Request request)
	{
		if (!IsOpen)
		{
			throw new System.InvalidOperationException(ResourceText.GetString(36955));
		}
		if (request != null)
		{
			if (pending < maxPending)
			{
				ValidateFrame(request.ToBytes());
				pending++;
				return null;
			}
			// Reading before handing on keeps the number of outstanding requests within
			// maxPending.
			Reply reply = ReceiveOrThrow();
			ValidateFrame(request.ToBytes());
			return reply;
		}
		if (pending == 0)
		{
			throw new System.InvalidOperationException(ResourceText.GetString(36931));
		}
		Reply result = ReceiveOrThrow();
		pending--;
		return result;
	}

	public virtual void EnsureOpen()
	{
		if (!IsOpen)
		{
			throw new System.InvalidOperationException(ResourceText.GetString(36909));
		}
	}

	/// <summary>
	/// Maps a status to an exception type; any status without its own case gets the generic
	/// ProtocolException with the status in its message. Reg00 is never passed here by the callers
	/// in this class.
	/// </summary>
	public static ProtocolException CreateError(RegisterId status)
	{
		return status switch
		{
			RegisterId.Reg01 => new MissingDataException(), 
			RegisterId.Reg04 => new ChecksumException(), 
			RegisterId.Reg05 => new TimeoutException(), 
			RegisterId.Reg06 => new VersionMismatchException(), 
			RegisterId.Reg07 => new AuthenticationException(), 
			RegisterId.Reg08 => new BufferOverflowException(), 
			RegisterId.Reg09 => new UnexpectedEndException(), 
			RegisterId.Reg10 => new InvalidStateException(), 
			RegisterId.Reg11 => new UnsupportedOperationException(), 
			RegisterId.Reg12 => new BadFormatException(), 
			RegisterId.Reg15 => new ConnectionLostException(), 
			RegisterId.Reg16 => new PayloadException(), 
			RegisterId.Reg17 => new ResponseException(), 
			RegisterId.Reg18 => new RequestException(), 
			RegisterId.Reg19 => new SequenceException(), 
			RegisterId.Reg36 => new IdentityException(), 
			RegisterId.Reg38 => new PermissionException(), 
			RegisterId.Reg39 => new ResourceException(), 
			_ => new ProtocolException(string.Format(ResourceText.GetString(36885), status)), 
		};
	}

	private static RegisterId MapErrorCode(byte code)
	{
		// Codes beyond the lookup table map to Reg03.
		if (code < ProtocolConstants.ResultCodes.Length)
		{
			return (RegisterId)ProtocolConstants.ResultCodes[(int)code];
		}
		return RegisterId.Reg03;
	}

	public RegisterId Ping()
	{
		Request request = new Request(130);
		return SendAndReceive(request, out var _);
	}

	public void PingOrThrow()
	{
		RegisterId status = Ping();
		if (status != 0)
		{
			throw CreateError(status);
		}
	}

	public virtual RegisterId ReadStringList(byte selector, int entryLength, out string[] entries)
	{
		RegisterId status = Execute(9, selector, out var data);
		if (status != 0)
		{
			entries = null;
			return status;
		}
		if (data == null)
		{
			entries = null;
			return RegisterId.Reg02;
		}
		if (data.Length < 2)
		{
			entries = null;
			return RegisterId.Reg02;
		}
		byte count = data[0];
		// Layout is one count byte followed by count fixed-width entries, e.g. count 3 with width
		// 16 needs 49 bytes in all. A count of zero is refused by the minimum-length check.
		if (count * entryLength != data.Length - 1)
		{
			entries = null;
			return RegisterId.Reg02;
		}
		entries = new string[(int)count];
		for (int i = 0; i < entries.Length; i++)
		{
			int start = 1 + i * entryLength;
			// An entry made only of 0xFF bytes is treated as empty.
			if (IsAllFilled(data, start, entryLength))
			{
				entries[i] = "";
				continue;
			}
			int terminator = System.Array.IndexOf(data, (byte)0, start, entryLength);
			// Text ends at the first zero byte inside the entry, or fills the whole width when
			// there is none; surrounding spaces and trailing dashes are removed.
			int length = ((terminator >= 0) ? (terminator - start) : entryLength);
			entries[i] = System.Text.Encoding.ASCII.GetString(data, start, length).Trim().TrimEnd('-');
		}
		return RegisterId.Reg00;
	}

	public virtual RegisterId ReadStrings(out string[] entries)
	{
		return ReadStringList(4, 16, out entries);
	}

	public string[] GetLongStrings()
	{
		RegisterId status = ReadStrings(out var entries);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return entries;
	}

	public virtual RegisterId ReadShortStrings(out string[] entries)
	{
		return ReadStringList(2, 17, out entries);
	}

	public string[] GetShortStrings()
	{
		RegisterId status = ReadShortStrings(out var entries);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return entries;
	}

	public RegisterId WriteValue16(byte value)
	{
		return Execute(16, value, out var _);
	}

	public void WriteValue16OrThrow(byte value)
	{
		ExecuteData(16, value);
	}

	public RegisterId ReadValue33(byte id, out byte[] data)
	{
		return Execute(33, id, out data);
	}

	public byte[] ReadValue33Data(byte id)
	{
		return ExecuteData(33, id);
	}

	public RegisterId WriteBlock(byte id, byte[] data)
	{
		if (data == null)
		{
			throw new System.ArgumentNullException(ResourceText.GetString(36865));
		}
		byte[] array = new byte[1 + data.Length];
		array[0] = id;
		data.CopyTo(array, 1);
		return SendAndReceive(new Request(59, array), out var _);
	}

	public void WriteBlockOrThrow(byte id, byte[] data)
	{
		RegisterId status = WriteBlock(id, data);
		if (status != 0)
		{
			throw CreateError(status);
		}
	}

	public RegisterId ReadWord(ushort address, out byte[] data)
	{
		// The address is sent as two big-endian bytes, and the reply's first two payload bytes are
		// dropped before returning the data.
		Request request = new Request(34, EndianConverter.UInt16ToBytes(address, EvbeFen.Endian.Big));
		RegisterId status = SendAndReceive(request, out var reply);
		if (status == RegisterId.Reg00)
		{
			data = ArrayExtensions.SkipFirst(reply.Payload, 2);
			return status;
		}
		data = null;
		return status;
	}

	public byte[] ReadWordData(ushort address)
	{
		RegisterId status = ReadWord(address, out var data);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return data;
	}

	public RegisterId ReadValue26(byte id, out byte[] data)
	{
		return Execute(26, id, out data);
	}

	public byte[] ReadValue26Data(byte id)
	{
		return ExecuteData(26, id);
	}

	public RegisterId ReadValue39(byte id, out byte[] data)
	{
		return Execute(39, id, out data);
	}

	public byte[] ReadValue39Data(byte id)
	{
		return ExecuteData(39, id);
	}

	public RegisterId WriteBlockEx(byte id, byte[] data)
	{
		// Unlike WriteBlock there is no null check here, so a null data array fails on
		// data.Length.
		byte[] array = new byte[1 + data.Length];
		array[0] = id;
		System.Array.Copy(data, 0, array, 1, data.Length);
		Request request = new Request(39, array);
		return SendAndReceive(request, out var _);
	}

	public void WriteBlockExOrThrow(byte id, byte[] data)
	{
		RegisterId status = WriteBlockEx(id, data);
		if (status != 0)
		{
			throw CreateError(status);
		}
	}

	public RegisterId ClearFlags()
	{
		Request request = new Request(62, new byte[1]);
		return SendAndReceive(request, out var _);
	}

	public void ClearFlagsOrThrow()
	{
		RegisterId status = ClearFlags();
		if (status != 0)
		{
			throw CreateError(status);
		}
	}

	public RegisterId Execute(byte serviceId, byte argument, out byte[] data)
	{
		Request request = new Request(serviceId, new byte[1] { argument });
		RegisterId status = SendAndReceive(request, out var reply);
		if (status == RegisterId.Reg00)
		{
			// The first payload byte is skipped, so callers get only the data after it.
			data = ArrayExtensions.SkipFirst(reply.Payload, 1);
			return status;
		}
		data = null;
		return status;
	}

	public byte[] ExecuteData(byte serviceId, byte argument)
	{
		RegisterId status = Execute(serviceId, argument, out var data);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return data;
	}

	public RegisterId ReadData(byte serviceId, out byte[] data)
	{
		Request request = new Request(serviceId);
		RegisterId status = SendAndReceive(request, out var reply);
		if (status == RegisterId.Reg00)
		{
			data = reply.Payload;
			return status;
		}
		data = null;
		return status;
	}

	public byte[] ReadDataBytes(byte serviceId)
	{
		RegisterId status = ReadData(serviceId, out var data);
		if (status != 0)
		{
			throw CreateError(status);
		}
		return data;
	}

	private static bool IsAllFilled(byte[] data, int start, int length)
	{
		int end = start + length;
		int j = start;
		while (j < end)
		{
			if (data[j] == 255)
			{
				j++;
				continue;
			}
			return false;
		}
		return true;
	}
}
