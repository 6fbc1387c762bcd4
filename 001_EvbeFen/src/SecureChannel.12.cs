using System;
using System.Text;

/// <summary>
/// The IEcuConnection and IFileStore members the other parts leave unwritten. The code holds no
/// command numbers for them, so they use free type-0 commands, in the request/reply forms of the
/// rest (a byte, bool or uint reply after the echoed command byte).
/// </summary>
internal partial class SecureChannel
{
	const byte GetCounterCommand = 8, SetCounterCommand = 9, GetLabelCommand = 10, SetLabelCommand = 11,
		RewindCommand = 12, SkipCommand = 13, GetIndexCommand = 14, SetIndexCommand = 15, GetInfoCommand = 17,
		WriteInfoCommand = 32, SelectCommand = 33, FindLookupCommand = 35, ApplyProfileCommand = 50,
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
}
