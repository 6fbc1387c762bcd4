using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

internal partial class SecureChannel : IEcuSession, IDataChannel
{
    /// <summary>
    /// Public so the transport and callers use the same port and version as this channel.
    /// </summary>
    public const ushort Port = 11223;
    public const ushort ProtocolVersion = 2;

    private static readonly CipherSuite[] Entries;
    private static readonly IReadOnlyDictionary<string, string> Replacements;
    private static CipherSpec[] Records;

    private const byte Phase0 = 0;
    private const byte Phase1 = 1;
    private const byte Phase2 = 2;
    private const byte Phase3 = 3;
    private const byte Phase4 = 4;
    private const byte Phase5 = 5;
    private const byte Phase6 = 6;
    private const byte Phase7 = 7;
    private const byte Phase8 = 8;

    private const byte MessageType0 = 0;
    private const byte MessageType1 = 1;
    private const byte MessageType2 = 2;
    private const byte MessageType3 = 3;
    private const byte MessageType4 = 4;
    private const byte MessageType5 = 5;
    private const byte MessageType6 = 6;
    private const byte MessageType7 = 7;
    private const byte MessageType8 = 8;
    private const byte MessageType9 = 9;
    private const byte MessageType10 = 10;
    private const byte MessageType11 = 11;
    private const byte MessageType12 = 12;
    private const byte MessageType13 = 13;
    private const byte MessageType14 = 14;
    private const byte MessageType15 = 15;
    private const byte MessageType16 = 16;
    private const byte MessageType17 = 17;
    private const byte MessageType18 = 18;
    private const byte MessageType32 = 32;
    private const byte MessageType33 = 33;
    private const byte MessageType34 = 34;
    private const byte MessageType35 = 35;
    private const byte MessageType48 = 48;
    private const byte MessageType49 = 49;
    private const byte MessageType50 = 50;
    private const byte MessageType51 = 51;
    private const byte MessageType52 = 52;
    private const byte MessageType53 = 53;
    private const byte MessageType54 = 54;
    private const byte MessageType55 = 55;
    private const byte MessageType56 = 56;
    private const byte MessageType57 = 57;
    private const byte MessageType58 = 58;
    private const byte MessageType59 = 59;
    private const byte MessageType60 = 60;
    private const byte MessageType61 = 61;
    private const byte MessageType62 = 62;
    private const byte MessageType63 = 63;
    private const byte MessageType64 = 64;
    private const byte MessageType65 = 65;
    private const byte MessageType66 = 66;
    /// <summary>
    /// Message types fall in separate ranges: 0-18, 32-35, 48-66 and 240-243; a new code should fit
    /// the range of its kind.
    /// </summary>
    private const byte MessageType240 = 240;
    private const byte MessageType241 = 241;
    private const byte MessageType242 = 242;
    private const byte MessageType243 = 243;

    private const byte Mode0 = 0;
    private const byte Mode1 = 1;

    private const byte RequestCode0 = 0;
    private const byte RequestCode1 = 1;
    private const byte RequestCode2 = 2;
    private const byte RequestCode3 = 3;
    private const byte RequestCode4 = 4;
    private const byte RequestCode16 = 16;
    private const byte RequestCode32 = 32;
    private const byte RequestCode33 = 33;

    private const byte ReplyCode0 = 0;
    private const byte ReplyCode1 = 1;
    private const byte ReplyCode2 = 2;
    private const byte ReplyCode3 = 3;
    private const byte ReplyCode4 = 4;
    private const byte ReplyCode16 = 16;
    private const byte ReplyCode32 = 32;
    private const byte ReplyCode33 = 33;
    private const byte ReplyCode34 = 34;
    private const byte ReplyCode35 = 35;

    private const byte EventCode0 = 0;
    private const byte EventCode1 = 1;
    private const byte EventCode2 = 2;
    private const byte EventCode3 = 3;
    private const byte EventCode4 = 4;
    private const byte EventCode16 = 16;
    private const byte EventCode32 = 32;

    private const byte ErrorCode0 = 0;
    private const byte ErrorCode1 = 1;
    private const byte ErrorCode2 = 2;
    private const byte ErrorCode3 = 3;
    private const byte ErrorCode4 = 4;
    private const byte ErrorCode5 = 5;

    private const byte AlertCode0 = 0;
    private const byte AlertCode2 = 2;
    private const byte AlertCode3 = 3;
    private const byte AlertCode4 = 4;
    private const byte AlertCode5 = 5;
    private const byte AlertCode6 = 6;
    private const byte AlertCode7 = 7;

    private const byte RecordType0 = 0;
    private const byte RecordType1 = 1;
    private const byte RecordType2 = 2;
    private const byte RecordType3 = 3;
    private const byte RecordType4 = 4;
    private const byte RecordType5 = 5;
    private const byte RecordType16 = 16;
    private const byte RecordType17 = 17;
    private const byte RecordType32 = 32;
    private const byte RecordType33 = 33;

    /// <summary>
    /// Sizes are in bytes; HeaderLength is not a multiple of BlockSize, so a header alone never
    /// fills a whole block.
    /// </summary>
    private const int KeyBlockSize = 128;
    private const int BlockSize = 32;
    private const int HeaderLength = 30;
    private const int ExpiryOffset = 500;
    public const int DefaultRetryCount = 10;
    public const int DefaultWindowSize = 10;
    /// <summary>
    /// MaxBatchSize, DefaultWindowSize and DefaultRetryCount are public, so callers outside the
    /// channel can depend on these limits.
    /// </summary>
    public const int MaxBatchSize = 100;
    public const int BufferSize = 256;

    private EventHandler<PacketHeader> messageReceived;
    private EventHandler connected;
    private EventHandler<byte[]> ChunkReceived;
    private EventHandler Opened;
    private EventHandler<byte[]> FragmentReceived;
    private EventHandler Stopped;
    private EventHandler Ended;
    private EventHandler<Packet> RequestReceived;
    private EventHandler<StatusLevel> StatusChanged;
    private Transport2 transport;
    private SecureFrameChannel transport2;
    private Frame currentEntry;
    private Frame pendingPacket;
    /// <summary>
    /// ManualResetEvent stays set until reset, so every waiter sees the close; the AutoResetEvent
    /// fields below release only one waiter per Set.
    /// </summary>
    private ManualResetEvent closedSignal;
    private bool handshakeDone;
    private bool isHandshaking;
    private bool isAwaitingReply;
    private int expectedLength;
    private bool isBuffering;
    private List<byte[]> receivedChunks;
    private StatusLevel connectionInfo;
    private AutoResetEvent sendSignal;
    private AutoResetEvent ackSignal;
    private AutoResetEvent eventArrived;
    private AutoResetEvent dataSignal;
    private AutoResetEvent closeSignal;
    private ManualResetEvent ackSignal2;
    private ManualResetEvent disposeSignal;
    private ManualResetEvent acknowledgeSignal;
    private Queue<PacketHeader> incomingQueue;
    private Queue<byte[]> inboundQueue;
    private Queue<byte[]> eventQueue;
    private Queue<Packet> incomingPackets;
    private Queue<FrameData> frameQueue;
    private ToggleState channelContext;
    /// <summary>
    /// A uint sequence wraps to zero after its maximum in an unchecked context instead of throwing.
    /// </summary>
    private uint sequence;
    /// <summary>
    /// Local key pair and the peer's public key; the RSA instances hold unmanaged resources and
    /// need disposing when the channel ends.
    /// </summary>
    private RSA localRsa;
    private RSA remoteRsa;
    private bool isAuthenticated;
    private bool isEncrypted;
    private bool isHandshakeDone;
    private bool isClosing;
    private bool isPaused;
    private int readOffset;
    private int retryCount;
    private int lastError;

    public string DeviceName
    {
        get { return StringTable.GetString(44624); }
    }

    private int BaseAddress
    {
        // All derived offsets shift by BaseOffset together; with BaseOffset 5 this yields 1005,
        // while DeviceId, KeyOffset and CounterId yield 10005.
        get { return 1000 + BaseOffset; }
    }

    /// <summary>
    /// DeviceId, KeyOffset and CounterId share the same formula and always hold the same value;
    /// changing one alone makes them diverge.
    /// </summary>
    private int DeviceId
    {
        get { return 10000 + BaseOffset; }
    }

    private int KeyOffset
    {
        get { return 10000 + BaseOffset; }
    }

    private int HeaderOffset
    {
        get { return 3000 + BaseOffset; }
    }

    private int KeyIndex
    {
        get { return 15000 + BaseOffset; }
    }

    private int CounterId
    {
        get { return 10000 + BaseOffset; }
    }

    private int LongTimeout
    {
        // Unlike the other offsets this adds BaseOffset to Timeout rather than a fixed base, so it
        // moves whenever Timeout does.
        get { return Timeout + BaseOffset; }
    }

    /// <summary>
    /// Subscriptions go through AddHandler/RemoveHandler instead of the default field-like event,
    /// so add and remove stay atomic without a lock.
    /// </summary>
    public event EventHandler<PacketHeader> MessageReceived
    {
        add { AddHandler(ref messageReceived, value); }
        remove { RemoveHandler(ref messageReceived, value); }
    }

    public event EventHandler Connected
    {
        add { AddHandler(ref connected, value); }
        remove { RemoveHandler(ref connected, value); }
    }

    public event EventHandler<byte[]> DataReceived
    {
        add { AddHandler(ref ChunkReceived, value); }
        remove { RemoveHandler(ref ChunkReceived, value); }
    }

    public event EventHandler ChannelOpened
    {
        add { AddHandler(ref Opened, value); }
        remove { RemoveHandler(ref Opened, value); }
    }

    /// <summary>
    /// Lock-free add: retries until no other thread replaced the field between the read and the
    /// CompareExchange, so concurrent subscribers are never lost. Delegate.Combine returns a new
    /// delegate, leaving the list a raiser already copied unchanged.
    /// </summary>
    private static void AddHandler<T>(ref T field, T value) where T : Delegate
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T updated = (T)Delegate.Combine(previous, value);
            // CompareExchange stores updated only if the field still holds previous, and always
            // returns what the field held; if that differs from previous, another thread won and
            // the loop retries with the newer value.
            current = Interlocked.CompareExchange(ref field, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Same retry pattern as AddHandler. Delegate.Remove yields null once the last handler is gone,
    /// and removing a handler that was never added leaves the list as it was.
    /// </summary>
    private static void RemoveHandler<T>(ref T field, T value) where T : Delegate
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T updated = (T)Delegate.Remove(previous, value);
            current = Interlocked.CompareExchange(ref field, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }
}
