/*
 * Describes one connection to a vehicle unit. Callers learn of received segments, raw byte frames,
 * connects, disconnects, status packets and state changes through events. They act on the unit
 * through methods that connect by device id, send and receive Segment arrays, read, write and
 * verify address ranges, move whole images, lock, and store named values. Most fallible operations
 * return bool instead of throwing, and the four Try*Range methods share one signature: an extended
 * flag, a uint start and a uint length.
 */
using System;

internal interface IEcuConnection
{
    event EventHandler<Segment> DataReceived;
    event EventHandler Connected;
    event EventHandler<byte[]> RawFrameReceived;
    event EventHandler Disconnected;
    event EventHandler<Packet> StatusChanged;
    event EventHandler<ConnectionState> ConnectionStateChanged;

    string DeviceName { get; }
    bool IsOpen { get; }
    bool IsBusy { get; }
    bool IsReady { get; }
    bool IsFaulted { get; }

    int BaudRate { get; set; }
    int Timeout { get; set; }
    int MaxPayload { get; }
    int RetryCount { get; }

    /// <summary>
    /// Returns whether connecting to the given device id succeeded.
    /// </summary>
    bool Connect(string deviceId);
    void Disconnect();
    void Initialize();
    void StartSession();
    void EndSession();
    void ResetAdapter();
    void Flush();
    string GetVersion();
    string GetSerialNumber();
    string GetEcuName();
    string GetCalibrationId();
    void SetProtocol(ProtocolKind protocol);
    bool CheckStatus(int code);
    void Start();
    int SendFrames(Segment[] frames);
    void ReceiveFrames(Segment[] frames);
    bool TryDequeueFrame(out Segment frame);
    void ClearBuffers();
    bool TrySetRange(bool extended, uint start, uint length);
    bool TryWriteRange(bool extended, uint start, uint length);
    bool TryReadRange(bool extended, uint start, uint length);
    bool TryVerifyRange(bool extended, uint start, uint length);
    void Pause();
    void Resume();
    bool IsTimerExpired(int milliseconds);
    void StopTimer();
    void SetLogLevel(TransferOptions options);
    void SetChannel(int channel);
    bool TryWriteBytes(byte[] data);
    int ReadByteCount(int maximum);
    void ResetCounters();
    void SetFlagMode(FlagMode mode);
    void LoadImage(byte[] image);
    void Verify();
    byte[] ReadImage();
    bool TryLock(int timeout);
    void Unlock();
    /// <summary>
    /// Sends two input bytes and returns two result bytes through out parameters; C# requires an
    /// implementation to assign both outs even when it returns false.
    /// </summary>
    bool TryExchange(int address, int length, TransferMode mode, byte firstValue, byte secondValue, out byte firstResult, out byte secondResult);
    bool TryAdjust(int offset, int amount);
    bool TrySetOption(Packet option);
    bool TryGetOption(out Packet option);
    void Calibrate();
    void Reboot();
    bool IsAuthenticated();
    bool CanRead();
    void Reinitialize();
    void ApplyProfile(ByteArrayCollection profile);
    void SetEnabled(bool enabled);
    void Save();
    FrameData GetStatus();
    uint GetCounter();
    void SetCounter(uint value);
    string GetLabel();
    void SetLabel(string label);
    void Rewind();
    void Skip();
    int GetIndex();
    void SetIndex(int index);
    /// <summary>
    /// Reads and writes a kind byte and a uint value under a name, paired with WriteInfo.
    /// </summary>
    bool TryGetInfo(string name, out byte kind, out uint value);
    void WriteInfo(string name, byte kind, uint value);
}
