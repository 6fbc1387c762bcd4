/*
 * Declares the contract for a session with a connected device. It covers opening and closing a
 * port, events for incoming packets, data and status changes, reading identifying strings, sending
 * and receiving messages, block transfers, and a keyed store of small values. Many operations
 * report their outcome as a bool, so callers learn of failure from return values.
 */
using System;

internal interface IEcuSession {
	string DeviceName {
		get;
	}
	/// <summary>
	/// PacketReceived carries a PacketHeader and HeaderReceived carries a Packet; go by the
	/// argument types, not the event names.
	/// </summary>
	event EventHandler<PacketHeader> PacketReceived;
	event EventHandler Opened;
	event EventHandler<byte[]> DataReceived;
	event EventHandler Closed;
	event EventHandler<Packet> HeaderReceived;
	event EventHandler<StatusLevel> StatusChanged;
	bool IsOpen {
		get;
	}
	bool IsBusy {
		get;
	}
	bool IsConnected {
		get;
	}
	bool IsReady {
		get;
	}
	int Timeout {
		get;
		set;
	}
	int RetryCount {
		get;
		set;
	}
	/// <summary>
	/// BaudRate has no setter here; changes go through SetBaudRate.
	/// </summary>
	int BaudRate {
		get;
	}
	int PortNumber {
		get;
	}
	bool Open(string port);
	void Close();
	void Reset2();
	void Start();
	void Stop();
	void Flush();
	bool CheckLink();
	void Pause();
	string ReadVersion();
	string ReadSerial();
	string ReadVin();
	string ReadCalibrationId();
	void SetWriteOption(WriteOption option);
	bool SelectBank(int bank);
	void ClearBuffer();
	/// <summary>
	/// SendMessages returns an int while QueueMessages returns nothing, so only sending gives the
	/// caller a result to check.
	/// </summary>
	int SendMessages(PacketHeader[] messages);
	void QueueMessages(PacketHeader[] messages);
	bool WaitForAck(int timeout);
	bool TryReceive(out PacketHeader message);
	void Abort();
	/// <summary>
	/// The four Configure methods share one shape: an on/off switch plus a uint id and mask, each
	/// returning a bool.
	/// </summary>
	bool ConfigureTiming(bool enabled, uint id, uint mask);
	bool ConfigureChecksum(bool enabled, uint id, uint mask);
	bool ConfigureEncryption(bool enabled, uint id, uint mask);
	bool ConfigureRetry(bool enabled, uint id, uint mask);
	void Lock();
	void Unlock();
	bool IsSupported(int feature);
	void Identify();
	void SetPayloadKind(AddressRange2 range);
	void SetBaudRate(int baudRate);
	bool WriteBlock(byte[] data);
	int ComputeChecksum(int length);
	/// <summary>
	/// Snapshot has a plain overload and one taking a ScanStage.
	/// </summary>
	void Snapshot();
	void Snapshot(ScanStage stage);
	void LoadBlock(byte[] data);
	void Commit();
	byte[] ReadBlock();
	bool RequestStep(int index, TransferStep step);
	void Erase();
	/// <summary>
	/// Sends two bytes with an address, length and ChannelKind, and hands back two result bytes
	/// through out parameters, which an implementation must assign on every normal return, whatever
	/// the bool result.
	/// </summary>
	bool ExchangeFrame(int address, int length, ChannelKind kind, byte first, byte second, out byte firstResult, out byte secondResult);
	bool ValidateRange(int start, int end);
	bool ApplyState(Packet state);
	bool TryGetState(out Packet state);
	void Suspend();
	void Resume();
	bool IsAlive();
	bool HasErrors();
	void Restart();
	void ApplyConfig(ByteArrayCollection config);
	void SetDebug(bool enabled);
	void Dump();
	FrameData GetReadStatus();
	uint GetCounter();
	void SetCounter(uint value);
	string GetLabel();
	void SetLabel(string label);
	void Sync();
	void Pump();
	int GetRevision();
	void SetRevision(int revision);
	/// <summary>
	/// TryLookup and StoreEntry work on the same shape of entry: a string key with a byte kind and
	/// a uint value.
	/// </summary>
	bool TryLookup(string key, out byte kind, out uint value);
	void StoreEntry(string key, byte kind, uint value);
}
