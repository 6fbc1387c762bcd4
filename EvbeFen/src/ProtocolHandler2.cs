/// <summary>
/// Request/reply exchange with one ECU over an IEcuSession: the twin of ProtocolSession, in the
/// names and status codes (FaultCode) of the generation that uses IEcuSession. Subclasses send
/// (CheckResponse) and read (ReadFrame) frames over their own link.
/// </summary>
internal abstract class ProtocolHandler2
{
	private int maxPending;

	private int pending;

	private readonly IEcuSession transport;

	protected IEcuSession Transport => transport;

	protected bool IsInitialized { get; set; }

	public int ReadTimeout { get; set; }

	public int LongTimeout { get; set; }

	public abstract bool IsConnected { get; }

	protected virtual int GetWindowLimit(int requested)
	{
		return 0;
	}

	protected virtual bool OnRequestSent(byte[] frame)
	{
		return false;
	}

	protected abstract bool CheckResponse(byte[] frame);

	protected abstract byte[] ReadFrame(int timeout);

	public abstract void Connect();

	public abstract void Disconnect();

	protected ProtocolHandler2(IEcuSession session)
	{
		transport = session;
		// Milliseconds: ordinary reads wait 2000, reads after a pending reply wait 6000.
		ReadTimeout = 2000;
		LongTimeout = 6000;
	}

	/// <summary>
	/// Only sends; Fault0 when the frame went out, Fault1 when not.
	/// </summary>
	public FaultCode SendRequest(Request request)
	{
		if (!IsConnected)
		{
			throw new System.InvalidOperationException();
		}
		if (CheckResponse(request.ToBytes()))
		{
			return FaultCode.Fault0;
		}
		return FaultCode.Fault1;
	}

	public void EnsureValidRequest(Request request)
	{
		FaultCode status = SendRequest(request);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
	}

	/// <summary>
	/// Reads until a positive reply to the request (its service id plus 0x40; any id from 0x40 when
	/// there is no request) or a negative reply (0x7F, service, code) other than "pending" (0x78),
	/// which makes it read on with LongTimeout. Other frames are dropped; no frame gives Fault1.
	/// </summary>
	public FaultCode ReceiveForRequest(out Response response, Request request)
	{
		if (!IsConnected)
		{
			throw new System.InvalidOperationException();
		}
		int timeout = ReadTimeout;
		while (true)
		{
			byte[] frame = ReadFrame(timeout);
			if (frame == null)
			{
				response = null;
				return FaultCode.Fault1;
			}
			if (frame[0] == 127)
			{
				response = null;
				if (frame.Length != 3)
				{
					return FaultCode.Fault2;
				}
				FaultCode code = MapErrorCode(frame[2]);
				if (code != FaultCode.Fault36)
				{
					return code;
				}
				timeout = LongTimeout;
				continue;
			}
			bool matches = request != null ? frame[0] == request.ServiceId + 64 : frame[0] >= 64;
			if (matches)
			{
				response = new Response(frame);
				return FaultCode.Fault0;
			}
		}
	}

	public FaultCode ReceiveAnyFrame(out Response response)
	{
		return ReceiveForRequest(out response, null);
	}

	public Response ReceiveOrThrow()
	{
		FaultCode status = ReceiveAnyFrame(out var response);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
		return response;
	}

	public Response SendAndReceive(Request request)
	{
		FaultCode status = TryExchange(request, out var response);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
		return response;
	}

	public FaultCode TryExchange(Request request, out Response response)
	{
		FaultCode status = SendRequest(request);
		if (status != FaultCode.Fault0)
		{
			response = null;
			return status;
		}
		return ReceiveForRequest(out response, request);
	}

	/// <summary>
	/// Pipelined mode: asks the link how many requests may be outstanding (one more than count,
	/// at most 32).
	/// </summary>
	public virtual void ConfigureWindow(int count, Mode mode)
	{
		if (count < 1)
		{
			throw new System.ArgumentOutOfRangeException(nameof(count));
		}
		if (IsInitialized)
		{
			throw new System.InvalidOperationException();
		}
		maxPending = GetWindowLimit(1 + count);
		if (maxPending <= 0)
		{
			throw new System.NotSupportedException();
		}
		if (maxPending > 32)
		{
			maxPending = 32;
		}
	}

	/// <summary>
	/// Pipelined mode: a request is handed on while fewer than the window are outstanding (null
	/// comes back); once full, one reply is read first. A null request drains one reply.
	/// </summary>
	public Response QueueRequest(Request request)
	{
		if (!IsInitialized)
		{
			throw new System.InvalidOperationException();
		}
		if (request != null)
		{
			if (pending < maxPending)
			{
				OnRequestSent(request.ToBytes());
				pending++;
				return null;
			}
			Response response = ReceiveOrThrow();
			OnRequestSent(request.ToBytes());
			return response;
		}
		if (pending == 0)
		{
			throw new System.InvalidOperationException();
		}
		Response result = ReceiveOrThrow();
		pending--;
		return result;
	}

	public virtual void EnsureInitialized()
	{
		if (!IsInitialized)
		{
			throw new System.InvalidOperationException();
		}
	}

	public static ProtocolException ToException(FaultCode status)
	{
		return status switch
		{
			FaultCode.Fault1 => new CodeReadException(),
			FaultCode.Fault4 => new ChecksumException(),
			FaultCode.Fault5 => new TimeoutException(),
			FaultCode.Fault6 => new VersionMismatchException(),
			FaultCode.Fault7 => new AuthenticationException(),
			FaultCode.Fault8 => new BufferOverflowException(),
			FaultCode.Fault9 => new BusyException(),
			FaultCode.Fault10 => new InvalidStateException(),
			FaultCode.Fault11 => new UnsupportedOperationException(),
			FaultCode.Fault12 => new BadFormatException(),
			FaultCode.Fault15 => new ConnectionLostException(),
			FaultCode.Fault16 => new PayloadException(),
			FaultCode.Fault17 => new ResponseException(),
			FaultCode.Fault18 => new RequestException(),
			FaultCode.Fault19 => new SequenceException(),
			FaultCode.Fault36 => new IdentityException(),
			FaultCode.Fault38 => new PermissionException(),
			FaultCode.Fault39 => new ResourceException(),
			_ => new ProtocolException(status.ToString()),
		};
	}

	private static FaultCode MapErrorCode(byte code)
	{
		if (code < ProtocolConstants.ResultCodes.Length)
		{
			return ProtocolConstants.ResultCodes[code];
		}
		return FaultCode.Fault3;
	}

	public virtual FaultCode ReadStringTable(byte selector, int entryLength, out string[] entries)
	{
		FaultCode status = TryExchangeByteCommand(9, selector, out var data);
		if (status != FaultCode.Fault0)
		{
			entries = null;
			return status;
		}
		if (data == null || data.Length < 2)
		{
			entries = null;
			return FaultCode.Fault2;
		}
		byte count = data[0];
		if (count * entryLength != data.Length - 1)
		{
			entries = null;
			return FaultCode.Fault2;
		}
		entries = new string[count];
		for (int i = 0; i < entries.Length; i++)
		{
			int start = 1 + i * entryLength;
			if (ArrayExtensions.ContainsByte(ArrayExtensions.Slice<byte>(data, start, entryLength), 255))
			{
				entries[i] = "";
				continue;
			}
			int terminator = System.Array.IndexOf(data, (byte)0, start, entryLength);
			int length = terminator >= 0 ? terminator - start : entryLength;
			entries[i] = System.Text.Encoding.ASCII.GetString(data, start, length).Trim().TrimEnd('-');
		}
		return FaultCode.Fault0;
	}

	/// <summary>
	/// Mode 09 calibration ids: 16-character entries.
	/// </summary>
	public virtual FaultCode TryReadIdentifiers(out string[] entries)
	{
		return ReadStringTable(4, 16, out entries);
	}

	/// <summary>
	/// Mode 09 VIN: 17-character entries.
	/// </summary>
	public virtual FaultCode TryReadVersionStrings(out string[] entries)
	{
		return ReadStringTable(2, 17, out entries);
	}

	public FaultCode TrySetValue16(byte value)
	{
		return TryExchangeByteCommand(16, value, out var _);
	}

	public void SetValue16(byte value)
	{
		ExchangeByteCommand(16, value);
	}

	public void SetMode(byte mode) => SetValue16(mode);

	public FaultCode TryReadBlock(byte id, out byte[] data)
	{
		return TryExchangeByteCommand(33, id, out data);
	}

	/// <summary>
	/// Service 0x22: the 16-bit identifier goes big-endian; the echoed identifier is dropped from
	/// the data.
	/// </summary>
	public FaultCode TryReadKeyedBlock(ushort identifier, out byte[] data)
	{
		Request request = new Request(34, EndianConverter.UInt16ToBytes(identifier, EvbeFen.Endian.Big));
		FaultCode status = TryExchange(request, out var response);
		if (status == FaultCode.Fault0)
		{
			data = ArrayExtensions.SkipFirst(response.Data, 2);
			return status;
		}
		data = null;
		return status;
	}

	public FaultCode TryReadIndexedBlock(byte id, out byte[] data)
	{
		return TryExchangeByteCommand(26, id, out data);
	}

	/// <summary>
	/// One-byte argument; the reply's first data byte (the echoed argument) is dropped.
	/// </summary>
	public FaultCode TryExchangeByteCommand(byte serviceId, byte argument, out byte[] data)
	{
		FaultCode status = TryExchange(new Request(serviceId, new byte[1] { argument }), out var response);
		if (status == FaultCode.Fault0)
		{
			data = ArrayExtensions.SkipFirst(response.Data, 1);
			return status;
		}
		data = null;
		return status;
	}

	public byte[] ExchangeByteCommand(byte serviceId, byte argument)
	{
		FaultCode status = TryExchangeByteCommand(serviceId, argument, out var data);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
		return data;
	}

	public FaultCode TryReadCommand(byte serviceId, out byte[] data)
	{
		FaultCode status = TryExchange(new Request(serviceId), out var response);
		data = status == FaultCode.Fault0 ? response.Data : null;
		return status;
	}

	public byte[] ReadCommand(byte serviceId)
	{
		FaultCode status = TryReadCommand(serviceId, out var data);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
		return data;
	}

	/// <summary>
	/// The keep-alive request (130) sent after a read, as ProtocolSession.Ping.
	/// </summary>
	public FaultCode Ping() => TryExchange(new Request(130), out _);

	// The names the log readers call these by.
	public void Send(Request request) => EnsureValidRequest(request);

	public Response Exchange(Request request) => SendAndReceive(request);

	public FaultCode Transact(Request request, out Response response) => TryExchange(request, out response);

	public FaultCode SendRequest(Request request, out Response response) => TryExchange(request, out response);

	public FaultCode SendAndReceive(Request request, out Response response) => TryExchange(request, out response);

	public FaultCode SendRequest(byte serviceId, byte argument, out byte[] data) => TryExchangeByteCommand(serviceId, argument, out data);

	public FaultCode Query(byte serviceId, byte argument, out byte[] data) => TryExchangeByteCommand(serviceId, argument, out data);

	public void SendControl(byte serviceId, byte argument) => ExchangeByteCommand(serviceId, argument);

	// Sub-function 3 of the define service clears every dynamic definition, as the readers send it.
	public void ClearDynamicIdentifier(byte serviceId) => ExchangeByteCommand(serviceId, 3);

	public FaultCode ReadDataByIdentifier(ushort identifier, out byte[] data) => TryReadKeyedBlock(identifier, out data);

	public FaultCode ReadIdentifier(ushort identifier, out byte[] data) => TryReadKeyedBlock(identifier, out data);

	public byte[] ReadIdentifier(ushort identifier)
	{
		FaultCode status = TryReadKeyedBlock(identifier, out var data);
		if (status != FaultCode.Fault0)
		{
			throw ToException(status);
		}
		return data;
	}

	public byte[] ReadLocalIdentifier(ushort identifier) => ReadIdentifier(identifier);
}
