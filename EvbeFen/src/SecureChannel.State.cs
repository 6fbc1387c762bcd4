/*
 * Wraps an encrypted frame channel over a Transport2 connection and exposes device queries,
 * connection flags and a lock-free state-change event. The constructor creates the channel on the
 * same transport, subscribes to its messages and builds the wait handles and queues that the rest
 * of the class uses. Initialize opens the transport before attaching the channel, and StartSession
 * undoes both in reverse order. Most queries send a request with deviceHandle and DefaultTimeout
 * through shared Request helpers, and then check or reshape the reply.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

partial class SecureChannel : IEcuConnection, IFileStore
{
	// Core
	public event EventHandler<ConnectionState> ConnectionStateChanged
	{
		// Takes a snapshot of StatusChanged2 and combines the new handler into it. CompareExchange
		// stores the result only if the field still holds that snapshot, and otherwise the loop
		// retries with the fresh value, so a concurrent subscription is not lost.
		add
		{
			var weakValue = StatusChanged2;
			var previousValue = default(EventHandler<ConnectionState>);

			do
			{
				previousValue = weakValue;
				weakValue = System.Threading.Interlocked.CompareExchange(ref StatusChanged2, (EventHandler<ConnectionState>)System.Delegate.Combine(previousValue, value), previousValue);
			}
			while (weakValue != previousValue);
		}
		// Uses the same compare-and-retry loop as add. When the last handler is removed,
		// Delegate.Remove yields null, which leaves the field null.
		remove
		{
			var weakValue = StatusChanged2;
			var previousValue = default(EventHandler<ConnectionState>);
			do
			{
				previousValue = weakValue;
				weakValue = System.Threading.Interlocked.CompareExchange(ref StatusChanged2, (EventHandler<ConnectionState>)System.Delegate.Remove(previousValue, value), previousValue);
			}
			while (weakValue != previousValue);
		}
	}

	// Properties
	private RSA LocalRsa
	{
		// Creates the key on the first read and returns the cached instance after that. PublicKey
		// below follows the same pattern.
		get
		{
			if (localKey == null)
			{
				localKey = CreateLocalRsa();
			}
			return localKey;
		}
	}

	private RSA PublicKey
	{
		get
		{
			if (remoteKey == null)
			{
				remoteKey = CreatePublicKey();
			}
			return remoteKey;
		}
	}

	public bool IsOpen
	{
		get
		{
			// Reads the transport's live connection state rather than a stored flag.
			return transport.IsConnected;
		}
	}

	public bool IsBusy
	{
		get
		{
			return isReady;
		}
		private set
		{
			isReady = value;
		}
	}

	public bool IsReady
	{
		get
		{
			return isClosing2;
		}
		private set
		{
			isClosing2 = value;
		}
	}

	public bool IsEncrypted
	{
		get
		{
			return isEncrypted;
		}
		private set
		{
			isEncrypted = value;
		}
	}

	public bool IsSecured
	{
		get
		{
			return isSecured;
		}
		private set
		{
			isSecured = value;
		}
	}

	public bool IsFaulted
	{
		get
		{
			return debugMode;
		}
		private set
		{
			debugMode = value;
		}
	}

	public int BaudRate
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

	public int Timeout
	{
		get
		{
			return lastAckSequence;
		}
		set
		{
			lastAckSequence = value;
		}
	}

	public int MaxPayload
	{
		get
		{
			// The value is read from the frame channel's counters on each access. Disconnect calls
			// that channel's ResetCounters.
			return handshake.BytesReceived;
		}
	}

	public int RetryCount
	{
		get
		{
			return handshake.BytesWritten;
		}
	}

	// Methods
	public bool Connect(string guid)
	{
		return HasIndexedMarker(guid);
	}

	public static bool ValidatePassphrase(string deviceId)
	{
		return HasTrailer(deviceId);
	}

	// Constructors
	public SecureChannel(Transport2 connection)
	{
		transport = connection;
		handshake = new EncryptedFrameChannel(connection);
		// The handler is attached before any queue or signal exists.
		handshake.MessageReceived += OnMessageReceived;
		inboundFrames = new List<byte[]>();
		// The ManualResetEvents stay set until they are reset, so every waiter sees them. The
		// AutoResetEvents release one waiter and then reset.
		stopSignal = new ManualResetEvent(false);
		dataAvailable = new AutoResetEvent(false);
		outgoingSignal = new AutoResetEvent(false);
		handshakeDone = new AutoResetEvent(false);
		ackSignal = new AutoResetEvent(false);
		flushSignal = new AutoResetEvent(false);
		closeSignal = new ManualResetEvent(false);
		abortSignal = new ManualResetEvent(false);
		inboundQueue = new Queue<Segment>();
		sendQueue = new Queue<byte[]>();
		inboundPackets = new Queue<byte[]>();
		pendingRequests = new Queue<Packet>();
		packetQueue = new Queue<FrameData>();
		// These assignments go through the properties, so readTimeout becomes 2000 and
		// lastAckSequence becomes DefaultTimeout.
		BaudRate = 2000;
		Timeout = DefaultTimeout;
	}

	public void Disconnect()
	{
		handshake.ResetCounters();
	}

	public void Initialize()
	{
		transport.Open();
		handshake.Attach();
	}

	public void StartSession()
	{
		handshake.Detach();
		transport.Close();
	}

	public void Flush()
	{
		SendFrame(1, 0, ToggleState.Off);
	}

	public string GetVersion()
	{
		return RequestText(0, 0, DefaultTimeout, deviceHandle);
	}

	public string GetSerialNumber()
	{
		return RequestText(0, 1, DefaultTimeout, deviceHandle);
	}

	public string GetEcuName()
	{
		byte[] b = RequestPayload(0, 6, DefaultTimeout, deviceHandle);
		// Anything other than exactly 16 bytes throws. Otherwise each byte is formatted with the
		// resource pattern and appended in reply order.
		if (b.Length != 16)
		{
			throw new TransportException(ResourceText.GetString(19941));
		}

		var result = new System.Text.StringBuilder();
		foreach (var aByte in b)
		{
			result.AppendFormat(ResourceText.GetString(19918), aByte);
		}

		return result.ToString();
	}

	public byte ReceiveByte()
	{
		return RequestByte(0, 7, DefaultTimeout, deviceHandle);
	}

	public static bool CheckSignature(string version)
	{
		return IsVersionAtLeast(version, ResourceText.GetString(19911));
	}

	public void EndSession()
	{
		var status = (ErrorCode)RequestSByte(0, 241, DefaultTimeout, deviceHandle);
		// Failure and Warning throw UnauthorizedAccessException with different messages, and any
		// other status returns normally.
		if (status == ErrorCode.Failure)
		{
			throw new UnauthorizedAccessException(ResourceText.GetString(19841));
		}
		if (status == ErrorCode.Warning)
		{
			throw new UnauthorizedAccessException(ResourceText.GetString(19901));
		}
	}

	public void ResetAdapter()
	{
		RequestSByte(0, 242, DefaultTimeout, deviceHandle);
	}

	public bool VerifyPacket(byte[] data, byte key)
	{
		// The frame is laid out as the fixed byte 49, then the key, then the data. For example, 3
		// data bytes give a 5-byte frame.
		var frame = new byte[2 + data.Length];
		WriteByte(frame, 0, 49);
		WriteByte(frame, 1, key);
		data.CopyTo(frame, 2);

		var request = new Packet2
		{
			Header = ToggleState.Off,
			Type = 0,
			Payload = frame
		};
		// If no reply arrives within the wait, the result is null and verification fails.
		var response = WaitForPacket(request, 2000);
		if (response == null)
		{
			return false;
		}

		// The reply must hold one leading byte plus one byte per data byte. Each reply byte at
		// index 1+i, XORed with the key, must equal data[i]. For example, with key 0x5A and data
		// 0x01, the reply byte must be 0x5B.
		if (response.Payload.Length != 1 + data.Length)
		{
			return false;
		}

		for (var i = 0; i < data.Length; i++)
		{
			if (data[i] != (response.Payload[1 + i] ^ key))
			{
				return false;
			}
		}

		return true;
	}

	public string GetCalibrationId()
	{
		return LookupCommandName(ReceiveByte());
	}

	public static string LookupCommandName(byte value)
	{
		string name;
		// A byte with no label maps to a fixed resource string instead of throwing.
		if (ByteLabels.TryGetValue(value, out name))
		{
			return name;
		}
		return ResourceText.GetString(19787);
	}

	public void SetProtocol(ProtocolKind protocol)
	{
		// The payload is 1 followed by the protocol value cast to a byte, and it is queued with
		// deviceHandle as its header.
		var writeData = new byte[2];
		writeData[0] = 1;
		writeData[1] = (byte)protocol;
		EnqueuePacket(new Packet2
		{
			Header = deviceHandle,
			Type = 1,
			Payload = writeData
		});
	}
}
