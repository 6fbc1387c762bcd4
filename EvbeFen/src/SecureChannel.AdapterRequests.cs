using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The members the other parts call and leave unwritten. The code holds no command numbers for the
/// IEcuConnection and IFileStore ones, so they use free type-0 commands, in the request/reply forms
/// of the rest (a byte, bool or uint reply after the echoed command byte); batch control frames
/// come as type 5.
/// </summary>
internal partial class SecureChannel
{
	const byte GetCounterCommand = 8, SetCounterCommand = 9, GetLabelCommand = 10, SetLabelCommand = 11,
		RewindCommand = 12, SkipCommand = 13, GetIndexCommand = 14, SetIndexCommand = 15, GetInfoCommand = 19,
		WriteInfoCommand = 20, SelectCommand = 21, FindLookupCommand = 35, ApplyProfileCommand = 50,
		SaveCommand = 51, IsConnectedCommand = 52, IsLoadedCommand = 53, IsValidCommand = 54;

	Packet2 BuildFrame(byte command, byte[] data)
	{
		byte[] body = new byte[1 + data.Length];
		body[0] = command;
		Array.Copy(data, 0, body, 1, data.Length);
		return new Packet2 { Type = 0, Header = deviceHandle, Payload = body };
	}

	/// <summary>
	/// Sends the batch request list; each later batch must hold one chunk per byte[] in it.
	/// </summary>
	public void ApplyProfile(ByteArrayCollection profile)
	{
		batchSize = profile.ByteArrayCount;
		if (!GetBooleanValue(BuildFrame(ApplyProfileCommand, Serialize(profile)), DefaultTimeout))
			throw new TransportException(ResourceText.GetString(30609));
	}

	public void SetEnabled(bool enabled)
	{
		IsFaulted = enabled;
	}

	public void Save()
	{
		SendFrame(0, SaveCommand, deviceHandle);
	}

	/// <summary>
	/// The next assembled batch, waiting up to the read timeout for one; null if none came.
	/// </summary>
	public FrameData GetStatus()
	{
		do
		{
			lock (packetQueue)
			{
				if (packetQueue.Count > 0)
					return packetQueue.Dequeue();
			}
		}
		while (flushSignal.WaitOne(BaudRate));
		return null;
	}

	public uint GetCounter()
	{
		return RequestUInt(0, GetCounterCommand, DefaultTimeout, deviceHandle);
	}

	public void SetCounter(uint value)
	{
		GetPacketOrThrow(BuildFrameWithPayload(0, SetCounterCommand, value, deviceHandle), DefaultTimeout);
	}

	public string GetLabel()
	{
		return RequestText(0, GetLabelCommand, DefaultTimeout, deviceHandle);
	}

	public void SetLabel(string label)
	{
		GetPacketOrThrow(BuildFrame(SetLabelCommand, Encoding.UTF8.GetBytes(label)), DefaultTimeout);
	}

	public void Rewind()
	{
		SendFrame(0, RewindCommand, deviceHandle);
	}

	public void Skip()
	{
		SendFrame(0, SkipCommand, deviceHandle);
	}

	public int GetIndex()
	{
		return (int)RequestUInt(0, GetIndexCommand, DefaultTimeout, deviceHandle);
	}

	public void SetIndex(int index)
	{
		GetPacketOrThrow(BuildFrameWithPayload(0, SetIndexCommand, (uint)index, deviceHandle), DefaultTimeout);
	}

	/// <summary>
	/// The reply to a known name is the command byte, the kind and a 4-byte value.
	/// </summary>
	public bool TryGetInfo(string name, out byte kind, out uint value)
	{
		Packet2 reply = GetPacketOrThrow(BuildFrame(GetInfoCommand, Encoding.UTF8.GetBytes(name)), DefaultTimeout);
		kind = 0;
		value = 0;
		if (reply.Payload.Length != 6)
			return false;
		kind = ReadByte(reply.Payload, 1);
		value = ReadUInt32(reply.Payload, 2);
		return true;
	}

	public void WriteInfo(string name, byte kind, uint value)
	{
		byte[] text = Encoding.UTF8.GetBytes(name);
		byte[] data = new byte[5 + text.Length];
		WriteByte(data, 0, kind);
		WriteUInt32(data, 1, value);
		Array.Copy(text, 0, data, 5, text.Length);
		GetPacketOrThrow(BuildFrame(WriteInfoCommand, data), DefaultTimeout);
	}

	public void Select(string path)
	{
		GetPacketOrThrow(BuildFrame(SelectCommand, Encoding.UTF8.GetBytes(path)), DefaultTimeout);
	}

	public LookupResult FindLookup(string key)
	{
		return (LookupResult)GetByteValue(BuildFrame(FindLookupCommand, Encoding.UTF8.GetBytes(key)), DefaultTimeout);
	}

	public bool IsConnected()
	{
		return RequestBool(0, IsConnectedCommand, DefaultTimeout, deviceHandle);
	}

	public bool IsLoaded()
	{
		return RequestBool(0, IsLoadedCommand, DefaultTimeout, deviceHandle);
	}

	public bool IsValid()
	{
		return RequestBool(0, IsValidCommand, DefaultTimeout, deviceHandle);
	}

	const bool xaqkrslwrtxv = false, xaqkrslwrtxw = true;

	/// <summary>
	/// A frame from the adapter: the reply to the request waiting in WaitForPacket (same type, its
	/// command byte echoed), else routed by type.
	/// </summary>
	void OnMessageReceived(object sender, Packet2 frame)
	{
		Packet2 request = incomingBuffer;
		if (request != null && frame.Type == request.Type && frame.Payload.Length > 0 && frame.Payload[0] == request.Payload[0])
		{
			outgoingBuffer = frame;
			stopSignal.Set();
			return;
		}
		if (frame.Payload.Length == 0)
			return;
		switch (frame.Type)
		{
			case 2:
				ReceiveCanFrames(frame);
				break;
			case 3:
				RouteInboundFrame(frame);
				break;
			case 4:
				ProcessResponseFrame(frame);
				break;
			case 5:
				ExecuteCommand(frame);
				break;
			case 8:
				RouteAckFrame(frame);
				break;
		}
	}

	/// <summary>
	/// Raw CAN frames, in BuildPacket's records: 4-byte id, completion flag, length, 6 data bytes.
	/// </summary>
	void ReceiveCanFrames(Packet2 frame)
	{
		if (frame.Payload.Length < 2)
			return;
		int count = frame.Payload[1];
		for (int index = 0, position = 2; index < count && position + 8 <= frame.Payload.Length; ++index, position += 14)
		{
			int length = Math.Min(ReadByte(frame.Payload, position + 5), frame.Payload.Length - position - 6);
			byte[] data = new byte[Math.Max(length, 0)];
			Array.Copy(frame.Payload, position + 6, data, 0, data.Length);
			uint id = ReadUInt32(frame.Payload, position);
			Segment segment = new Segment { SegmentId = id, Offset = id, IsComplete = ReadByte(frame.Payload, position + 4) != 0, Payload = data };
			lock (inboundQueue)
			{
				inboundQueue.Enqueue(segment);
				dataAvailable.Set();
			}
			messageReceived?.Invoke(this, segment);
		}
	}

	/// <summary>
	/// A CAN filter: command, variant, extended-id flag, id and mask.
	/// </summary>
	bool SendRangeRequest(byte command, bool variant, bool extended, uint id, uint mask)
	{
		byte[] body = new byte[11];
		WriteByte(body, 0, command);
		WriteByte(body, 1, (byte)(variant ? 1 : 0));
		WriteByte(body, 2, (byte)(extended ? 1 : 0));
		WriteUInt32(body, 3, id);
		WriteUInt32(body, 7, mask);
		return GetBooleanValue(new Packet2 { Type = 2, Header = deviceHandle, Payload = body }, DefaultTimeout);
	}

	static bool IsVersionAtLeast(string version, string minimum)
	{
		Version actual, required;
		return Version.TryParse(version, out actual) && Version.TryParse(minimum, out required) && actual >= required;
	}

	static RSA CreateLocalRsa()
	{
		return RSA.Create(1024);
	}

	/// <summary>
	/// The adapter's public key, from adapter_public_key.pem in the app's files; without it no
	/// signature of the adapter verifies.
	/// </summary>
	static RSA CreatePublicKey()
	{
		RSA key = RSA.Create(1024);
		string path = Path.Combine(Dispatcher.RootDirectory, "adapter_public_key.pem");
		if (File.Exists(path))
			key.ImportFromPem(File.ReadAllText(path));
		return key;
	}

	/// <summary>
	/// The licence claim and the licence report the licence screen asks through StoreAdapter: the code
	/// holds neither their commands nor the record's layout, so neither is supported.
	/// </summary>
	public void Execute() => throw new NotSupportedException("Claiming a licence is not supported: its command is not in the code");

	public string ReadValue() => throw new NotSupportedException("Reading the licence report is not supported: its command is not in the code");
}
