using System;

/// <summary>
/// SecureChannel as the other generation's vehicle interface (IEcuSession, IDataChannel): each
/// member is the IEcuConnection/IFileStore member in the same place, under the older name; CAN
/// frames are PacketHeader there and Segment here, field for field.
/// </summary>
internal partial class SecureChannel : IEcuSession, IDataChannel
{
	private EventHandler<PacketHeader> packetReceived;
	private EventHandler<StatusLevel> statusLevelChanged;

	event EventHandler<PacketHeader> IEcuSession.PacketReceived
	{
		add { if (packetReceived == null) DataReceived += OnSegmentReceived; packetReceived += value; }
		remove { packetReceived -= value; if (packetReceived == null) DataReceived -= OnSegmentReceived; }
	}
	event EventHandler IEcuSession.Opened { add => Connected += value; remove => Connected -= value; }
	event EventHandler<byte[]> IEcuSession.DataReceived { add => RawFrameReceived += value; remove => RawFrameReceived -= value; }
	event EventHandler IEcuSession.Closed { add => Disconnected += value; remove => Disconnected -= value; }
	event EventHandler<Packet> IEcuSession.HeaderReceived { add => StatusChanged += value; remove => StatusChanged -= value; }
	event EventHandler<StatusLevel> IEcuSession.StatusChanged
	{
		add { if (statusLevelChanged == null) ConnectionStateChanged += OnConnectionStateChanged; statusLevelChanged += value; }
		remove { statusLevelChanged -= value; if (statusLevelChanged == null) ConnectionStateChanged -= OnConnectionStateChanged; }
	}

	private void OnSegmentReceived(object sender, Segment segment)
	{
		packetReceived?.Invoke(this, ToPacketHeader(segment));
	}

	private void OnConnectionStateChanged(object sender, ConnectionState state)
	{
		statusLevelChanged?.Invoke(this, (StatusLevel)state);
	}

	private static PacketHeader ToPacketHeader(Segment segment)
	{
		return new PacketHeader { Id = segment.SegmentId, IsFinal = segment.IsComplete, Offset = segment.Offset, Payload = segment.Payload };
	}

	private static Segment[] ToSegments(PacketHeader[] messages)
	{
		return Array.ConvertAll(messages, m => new Segment { SegmentId = m.Id, IsComplete = m.IsFinal, Offset = m.Offset, Payload = m.Payload });
	}

	bool IEcuSession.IsConnected => IsReady;
	bool IEcuSession.IsReady => IsFaulted;
	int IEcuSession.Timeout { get => BaudRate; set => BaudRate = value; }
	int IEcuSession.RetryCount { get => Timeout; set => Timeout = value; }
	int IEcuSession.BaudRate => RetryCount;
	int IEcuSession.PortNumber => MaxPayload;

	bool IEcuSession.Open(string port) => Connect(port);
	void IEcuSession.Close() => Disconnect();
	void IEcuSession.Reset2() => Initialize();
	void IEcuSession.Start() => StartSession();
	void IEcuSession.Stop() => EndSession();
	void IEcuSession.Flush() => ResetAdapter();
	bool IEcuSession.CheckLink() => IsAuthenticated();
	void IEcuSession.Pause() => Flush();
	string IEcuSession.ReadVersion() => GetVersion();
	string IEcuSession.ReadSerial() => GetSerialNumber();
	string IEcuSession.ReadVin() => GetEcuName();
	string IEcuSession.ReadCalibrationId() => GetCalibrationId();
	void IEcuSession.SetWriteOption(WriteOption option) => SetProtocol((ProtocolKind)option);
	bool IEcuSession.SelectBank(int bank) => CheckStatus(bank);
	void IEcuSession.ClearBuffer() => Start();
	int IEcuSession.SendMessages(PacketHeader[] messages) => SendFrames(ToSegments(messages));
	void IEcuSession.QueueMessages(PacketHeader[] messages) => ReceiveFrames(ToSegments(messages));
	bool IEcuSession.WaitForAck(int timeout) => throw new NotSupportedException();
	bool IEcuSession.TryReceive(out PacketHeader message)
	{
		bool received = TryDequeueFrame(out Segment segment);
		message = received ? ToPacketHeader(segment) : default(PacketHeader);
		return received;
	}
	void IEcuSession.Abort() => ClearBuffers();
	bool IEcuSession.ConfigureTiming(bool enabled, uint id, uint mask) => TrySetRange(enabled, id, mask);
	bool IEcuSession.ConfigureChecksum(bool enabled, uint id, uint mask) => TryWriteRange(enabled, id, mask);
	bool IEcuSession.ConfigureEncryption(bool enabled, uint id, uint mask) => TryReadRange(enabled, id, mask);
	bool IEcuSession.ConfigureRetry(bool enabled, uint id, uint mask) => TryVerifyRange(enabled, id, mask);
	void IEcuSession.Lock() => Pause();
	void IEcuSession.Unlock() => Resume();
	bool IEcuSession.IsSupported(int feature) => IsTimerExpired(feature);
	void IEcuSession.Identify() => StopTimer();
	void IEcuSession.SetPayloadKind(AddressRange2 range) => SetLogLevel(range);
	void IEcuSession.SetBaudRate(int baudRate) => SetChannel(baudRate);
	bool IEcuSession.WriteBlock(byte[] data) => TryWriteBytes(data);
	int IEcuSession.ComputeChecksum(int length) => ReadByteCount(length);
	void IEcuSession.Snapshot() => ResetCounters();
	void IEcuSession.Snapshot(ScanStage stage) => SetFlagMode((FlagMode)stage);
	void IEcuSession.LoadBlock(byte[] data) => LoadImage(data);
	void IEcuSession.Commit() => Verify();
	byte[] IEcuSession.ReadBlock() => ReadImage();
	bool IEcuSession.RequestStep(int index, TransferStep step) => TryLock(index);
	void IEcuSession.Erase() => Unlock();
	bool IEcuSession.ExchangeFrame(int address, int length, ChannelKind kind, byte first, byte second, out byte firstResult, out byte secondResult)
		=> TryExchange(address, length, (TransferMode)kind, first, second, out firstResult, out secondResult);
	bool IEcuSession.ValidateRange(int start, int end) => TryAdjust(start, end);
	bool IEcuSession.ApplyState(Packet state) => TrySetOption(state);
	bool IEcuSession.TryGetState(out Packet state) => TryGetOption(out state);
	void IEcuSession.Suspend() => Calibrate();
	void IEcuSession.Resume() => Reboot();
	bool IEcuSession.IsAlive() => IsAuthenticated();
	bool IEcuSession.HasErrors() => CanRead();
	void IEcuSession.Restart() => Reinitialize();
	void IEcuSession.ApplyConfig(ByteArrayCollection config) => ApplyProfile(config);
	void IEcuSession.SetDebug(bool enabled) => SetEnabled(enabled);
	void IEcuSession.Dump() => Save();
	FrameData IEcuSession.GetReadStatus() => GetStatus();
	void IEcuSession.Sync() => Rewind();
	void IEcuSession.Pump() => Skip();
	int IEcuSession.GetRevision() => GetIndex();
	void IEcuSession.SetRevision(int revision) => SetIndex(revision);
	bool IEcuSession.TryLookup(string key, out byte kind, out uint value) => TryGetInfo(key, out kind, out value);
	void IEcuSession.StoreEntry(string key, byte kind, uint value) => WriteInfo(key, kind, value);

	void IDataChannel.Register(string name) => Select(name);
	// The lookup's answer in the same place: right passcode, wrong one, locked out for a while.
	ReadResult IDataChannel.Resolve(string name) => (ReadResult)(int)FindLookup(name);
	bool IDataChannel.IsAvailable() => IsConnected();
	bool IDataChannel.IsEnabled() => IsLoaded();
	bool IDataChannel.IsClosed() => IsValid();
}
