using System;
using System.IO;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
	public bool SendConfiguration(byte value1, byte value2, byte value3, byte value4, byte value5)
	{
		Packet2 request = default(Packet2);
		byte[] data = new byte[6];
		WriteByte(data, 0, 33);
		WriteByte(data, 1, value1);
		WriteByte(data, 2, value2);
		WriteByte(data, 3, value3);
		WriteByte(data, 4, value4);
		WriteByte(data, 5, value5);
		request = new Packet2
		{
			Header = deviceHandle,
			Type = 8,
			Payload = data
		};
		// The wait is BaudRate milliseconds but never less than 2500, so a small BaudRate cannot
		// shorten the configuration round trip below that floor.
		int timeout = Math.Max(BaudRate, 2500);
		// isClosing stays set only while the reply is awaited; the finally block clears it even
		// when GetBooleanValue throws.
		isClosing = true;
		bool result;
		try
		{
			result = GetBooleanValue(request, timeout);
		}
		finally
		{
			isClosing = false;
		}
		return result;
	}

	public bool TryLock(int value)
	{
		Packet2 request = default(Packet2);
		byte[] data = new byte[5];
		data[0] = 0;
		WriteUInt32(data, 1, (uint)value);
		request = new Packet2
		{
			Header = deviceHandle,
			Type = 4,
			Payload = data
		};
		bool success = GetBooleanValue(request, 1000);
		if (success)
		{
			// IsFaulted is set only when the lock is confirmed; Unlock clears it without waiting
			// for a reply.
			IsFaulted = true;
		}
		return success;
	}

	public void Unlock()
	{
		SendFrame(4, 1, deviceHandle);
		IsFaulted = false;
	}

	public bool TryExchange(int first, int second, TransferMode mode, byte argument1, byte argument2, out byte result1, out byte result2)
	{
		Packet2 request = default(Packet2);
		Packet2 response = default(Packet2);
		byte[] data = new byte[8];
		WriteByte(data, 0, 2);
		WriteUInt16(data, 1, (ushort)first);
		WriteUInt16(data, 3, (ushort)second);
		WriteByte(data, 5, (byte)mode);
		WriteByte(data, 6, argument1);
		WriteByte(data, 7, argument2);
		request = new Packet2
		{
			Header = deviceHandle,
			Type = 4,
			Payload = data
		};
		response = GetPacketOrThrow(request, BaudRate);
		// A valid reply is exactly four bytes: byte 1 is the accepted flag and bytes 2 and 3 are
		// the results.
		if (response.Payload.Length != 4)
		{
			throw new TransportException(ResourceText.GetString(29397));
		}
		bool accepted = response.Payload[1] != 0;
		if (accepted)
		{
			result1 = response.Payload[2];
			result2 = response.Payload[3];
			return accepted;
		}
		// Both outputs are zeroed when the unit declines, since out parameters must be assigned.
		result1 = 0;
		result2 = 0;
		return accepted;
	}

	public bool QueryFirmwareInfo(byte selector, out byte major, out byte minor)
	{
		Packet2 request = default(Packet2);
		Packet2 response = default(Packet2);
		byte[] data = new byte[2];
		WriteByte(data, 0, 3);
		WriteByte(data, 1, selector);
		request = new Packet2
		{
			Header = deviceHandle,
			Type = 4,
			Payload = data
		};
		response = GetPacketOrThrow(request, 4000);
		if (response.Payload.Length != 4)
		{
			throw new TransportException(ResourceText.GetString(29374));
		}
		bool available = response.Payload[1] != 0;
		if (available)
		{
			major = response.Payload[2];
			minor = response.Payload[3];
			return available;
		}
		major = 0;
		minor = 0;
		return available;
	}

	public bool TryAdjust(int first, int second)
	{
		Packet2 request = default(Packet2);
		int timeout = default(int);
		// Values above 65535 are rejected rather than truncated by the ushort casts below;
		// negative values are not checked here.
		if (first > 65535)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(29339), string.Format(ResourceText.GetString(29328), ushort.MaxValue));
		}
		if (second > 65535)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(29312), string.Format(ResourceText.GetString(29328), ushort.MaxValue));
		}
		// The timeout grows with both arguments, for example 3000 and 500 give 4500 ms; the range
		// checks above keep each part within ushort.
		timeout = first + second + 1000;
		byte[] data = new byte[5];
		WriteByte(data, 0, 4);
		WriteUInt16(data, 1, (ushort)first);
		WriteUInt16(data, 3, (ushort)second);
		request = new Packet2
		{
			Header = deviceHandle,
			Type = 4,
			Payload = data
		};
		return GetBooleanValue(request, timeout);
	}

	public bool TrySetOption(Packet option)
	{
		byte[] data = new byte[5 + option.Payload.Length];
		WriteByte(data, 0, BlockSize);
		WriteByte(data, 1, (byte)option.Kind);
		WriteByte(data, 2, (byte)(option.IsFinal ? 1 : 0));
		WriteByte(data, 3, option.Flags);
		WriteByte(data, 4, option.Version);
		Array.Copy(option.Payload, 0, data, 5, option.Payload.Length);
		lock (pendingRequests)
		{
			// Queued replies are dropped before the new option is sent, so TryGetOption only
			// returns packets that arrive after this request.
			pendingRequests.Clear();
		}
		Packet2 request = new Packet2
		{
			Header = deviceHandle,
			Type = 4,
			Payload = data
		};
		return GetBooleanValue(request, BaudRate);
	}

	/// <summary>
	/// Returns the next queued packet, waiting up to BaudRate ms per signal; it returns false once
	/// a wait elapses with the queue still empty.
	/// </summary>
	public bool TryGetOption(out Packet option)
	{
		bool result = false;
		do
		{
			lock (pendingRequests)
			{
				if (pendingRequests.Count > 0)
				{
					option = pendingRequests.Dequeue();
					result = true;
					return result;
				}
			}
		}
		while (ackSignal.WaitOne(BaudRate));
		option = default(Packet);
		return false;
	}

	public void Calibrate()
	{
		SendFrame(0, 2, ToggleState.Off);
	}

	public void Reboot()
	{
		SendFrame(0, 48, ToggleState.Off);
	}

	public bool IsAuthenticated()
	{
		try
		{
			// Any failure, including a thrown exception, counts as not authenticated.
			Packet2 objectReceived = BuildFrame(0, 3, deviceHandle);
			var response = WaitForPacket(objectReceived, 1000);
			return response != null;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public bool CanRead()
	{
		return RequestBool(0, 3, 1000, deviceHandle);
	}

	public void Reinitialize()
	{
		SendFrame(0, 4, deviceHandle);
	}

	public void UploadFirmware(string path, Action<int> progress = null)
	{
		byte[] firmware = File.ReadAllBytes(path);
		SendData(firmware, progress);
	}
}
