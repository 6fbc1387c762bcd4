/*
 * Holds the constants, state fields and event accessors of SecureChannel. Byte constants are
 * grouped by name prefix: states, commands, payload kinds, errors, severities, key usages,
 * channels, log levels, routes, transfers, priorities, steps, phases, results and formats. Several
 * groups reuse the same numbers, so a byte means something only where its reader knows which group
 * it belongs to. The three custom events update their backing delegate fields with a lock-free
 * compare-and-swap loop, so handlers can be added or removed from any thread without a lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
	/// <summary>
	/// Looks up resource text 19945 on every read; nothing is cached.
	/// </summary>
	public string DeviceName
	{
		get
		{
			return ResourceText.GetString(19945);
		}
	}

	public const ushort ProtocolMagic = 11223;

	public const ushort ProtocolVersion = 2;

	/// <summary>
	/// These static maps have no initializer, so they stay null until something assigns them.
	/// </summary>
	private static IReadOnlyDictionary<byte, string> ByteLabels;

	private static IReadOnlyDictionary<byte, string> CodeLookup;

	private static IReadOnlyDictionary<string, bool> FlagByName;

	/// <summary>
	/// The state codes run without gaps from 0 to 8.
	/// </summary>
	private const byte StateIdle = 0;

	private const byte StateConnecting = 1;

	private const byte StateHandshake = 2;

	private const byte StateReady = 3;

	private const byte StateStreaming = 4;

	private const byte StateClosing = 5;

	private const byte StateFaulted = 6;

	private const byte StateRetrying = 7;

	private const byte StateClosed = 8;

	/// <summary>
	/// The command codes 0 to 18 overlap the state codes 0 to 8, so a value of 3 is StateReady in
	/// one place and CmdAuthOk in another.
	/// </summary>
	private const byte CmdHello = 0;

	private const byte CmdHelloAck = 1;

	private const byte CmdAuth = 2;

	private const byte CmdAuthOk = 3;

	private const byte CmdAuthFail = 4;

	private const byte CmdKeyRequest = 5;

	private const byte CmdKeyReply = 6;

	private const byte CmdPing = 7;

	private const byte CmdPong = 8;

	private const byte CmdData = 9;

	private const byte CmdDataAck = 10;

	private const byte CmdDataNak = 11;

	private const byte CmdWindow = 12;

	private const byte CmdWindowAck = 13;

	private const byte CmdRekey = 14;

	private const byte CmdRekeyAck = 15;

	private const byte CmdCancel = 16;

	private const byte CmdClose = 17;

	private const byte CmdReset = 18;

	private const byte PayloadText = 32;

	private const byte PayloadBinary = 33;

	private const byte PayloadJson = 34;

	private const byte PayloadCompressed = 35;

	/// <summary>
	/// The error codes start at 48 and run without gaps to 62, which keeps them apart from the
	/// command range 0 to 18.
	/// </summary>
	private const byte ErrorNone = 48;

	private const byte ErrorTimeout = 49;

	private const byte ErrorChecksum = 50;

	private const byte ErrorLength = 51;

	private const byte ErrorVersion = 52;

	private const byte ErrorAuth = 53;

	private const byte ErrorDenied = 54;

	private const byte ErrorBusy = 55;

	private const byte ErrorNotFound = 56;

	private const byte ErrorInternal = 57;

	private const byte ErrorRange = 58;

	private const byte ErrorFormat = 59;

	private const byte ErrorUnsupported = 60;

	private const byte ErrorAborted = 61;

	private const byte ErrorOverflow = 62;

	/// <summary>
	/// The severities sit at the top of the byte range, 240 to 243, away from every other group.
	/// </summary>
	private const byte SeverityDebug = 240;

	private const byte SeverityInfo = 241;

	private const byte SeverityWarning = 242;

	private const byte SeverityFatal = 243;

	private const byte FlagNone = 0;

	private const byte FlagCompressed = 1;

	private const byte KeyUsageSign = 0;

	private const byte KeyUsageVerify = 1;

	private const byte KeyUsageEncrypt = 2;

	private const byte KeyUsageDecrypt = 3;

	private const byte KeyUsageWrap = 4;

	private const byte ChannelControl = 16;

	private const byte ChannelData = 32;

	private const byte ChannelEvent = 33;

	private const byte LogLevelTrace = 0;

	private const byte LogLevelDebug = 1;

	private const byte LogLevelInfo = 2;

	private const byte LogLevelWarn = 3;

	private const byte LogLevelError = 4;

	private const byte RouteLocal = 16;

	private const byte RouteRemote = 32;

	private const byte RouteBroadcast = 33;

	private const byte RouteRelay = 34;

	private const byte RouteMirror = 35;

	private const byte TransferIdle = 0;

	private const byte TransferRequested = 1;

	private const byte TransferActive = 2;

	private const byte TransferPaused = 3;

	private const byte TransferDone = 4;

	private const byte PriorityLow = 16;

	private const byte PriorityHigh = 32;

	private const byte StepOpen = 0;

	private const byte StepSend = 1;

	private const byte StepRecv = 2;

	private const byte StepSeal = 3;

	private const byte StepVerify = 4;

	private const byte StepClose = 5;

	private const byte PhaseBoot = 0;

	/// <summary>
	/// The phase codes skip 1: PhaseBoot is 0 and PhaseInit is 2.
	/// </summary>
	private const byte PhaseInit = 2;

	private const byte PhaseSync = 3;

	private const byte PhaseLoad = 4;

	private const byte PhaseRun = 5;

	private const byte PhaseSave = 6;

	private const byte PhaseHalt = 7;

	private const byte ResultOk = 0;

	private const byte ResultPartial = 1;

	private const byte ResultRetry = 2;

	private const byte ResultSkipped = 3;

	private const byte ResultCancelled = 4;

	private const byte ResultUnknown = 5;

	private const byte FormatRaw = 16;

	private const byte FormatPacked = 17;

	private const byte FormatSealed = 32;

	private const byte FormatSigned = 33;

	private const int BufferSize = 128;

	private const int BlockSize = 32;

	private const int MaxNameLength = 30;

	private const int DefaultTimeout = 1000;

	/// <summary>
	/// The timeouts are in milliseconds. Connect and read both allow 10000, LongTimeoutMs allows
	/// 3000 and ReadTimeoutMs2 allows 15000.
	/// </summary>
	private const int ConnectTimeoutMs = 10000;

	private const int ReadTimeoutMs = 10000;

	private const int LongTimeoutMs = 3000;

	private const int ReadTimeoutMs2 = 15000;

	private const int ExtendedLengthOffset = 500;

	public const int MaxRetries = 10;

	public const int MaxPendingRequests = 10;

	public const int ChunkSize = 100;

	public const int BufferSize2 = 256;

	/// <summary>
	/// These delegates are private backing stores. The accessors below wire up only
	/// messageReceived, closed and DataReceived2.
	/// </summary>
	private EventHandler<Segment> messageReceived;

	private EventHandler closed;

	private EventHandler<byte[]> DataReceived2;

	private EventHandler Acknowledged;

	private EventHandler<byte[]> ChunkReceived;

	private EventHandler Ready;

	private EventHandler Finished;

	private EventHandler<Packet> ResponseReceived;

	private EventHandler<ConnectionState> StatusChanged2;

	private Transport2 transport;

	private EncryptedFrameChannel handshake;

	private Packet2 incomingBuffer;

	private Packet2 outgoingBuffer;

	private ManualResetEvent stopSignal;

	/// <summary>
	/// These flags start false, and the counters start at zero, until they are assigned.
	/// </summary>
	private bool IsActive;

	private bool IsSending;

	private bool isClosing;

	private int batchSize;

	private bool batchMode;

	private List<byte[]> inboundFrames;

	private ConnectionState endpoint;

	private AutoResetEvent dataAvailable;

	private AutoResetEvent outgoingSignal;

	private AutoResetEvent handshakeDone;

	private AutoResetEvent ackSignal;

	private AutoResetEvent flushSignal;

	private ManualResetEvent closeSignal;

	private ManualResetEvent abortSignal;

	private Queue<Segment> inboundQueue;

	private Queue<byte[]> sendQueue;

	private Queue<byte[]> inboundPackets;

	private Queue<Packet> pendingRequests;

	private Queue<FrameData> packetQueue;

	/// <summary>
	/// The global:: prefix makes the compiler look up ToggleState from the root namespace, not from
	/// a nearer type with the same name.
	/// </summary>
	private global::ToggleState deviceHandle;

	/// <summary>
	/// Both RSA keys are null until they are assigned.
	/// </summary>
	private RSA localKey;

	private RSA remoteKey;

	private bool isReady;

	private bool isClosing2;

	private bool isEncrypted;

	private bool isSecured;

	private bool debugMode;

	private int readTimeout;

	private int lastAckSequence;

	public string ChannelPath
	{
		get
		{
			return ResourceText.GetString(19951);
		}
	}

	/// <summary>
	/// Subscribers to DataReceived are stored in messageReceived.
	/// </summary>
	public event EventHandler<Segment> DataReceived
	{
		add
		{
			// The loop takes a snapshot of the handler list, builds a new combined list from it,
			// and publishes that list only if the field still holds the snapshot. For example, if
			// another thread adds handler B between the read and the swap, CompareExchange returns
			// the list that includes B. That list no longer equals previous, so the loop retries
			// and combines onto it, and B is kept.
			EventHandler<Segment> current = messageReceived;
			EventHandler<Segment> previous;
			do
			{
				previous = current;
				EventHandler<Segment> combined = (EventHandler<Segment>)Delegate.Combine(previous, value);
				// CompareExchange always returns the value the field held before the call. The
				// swap happened only when that value equals previous.
				current = Interlocked.CompareExchange(ref messageReceived, combined, previous);
			}
			while (current != previous);
		}
		// This mirrors the add loop. Delegate.Remove returns the list unchanged when the handler
		// is absent, so removing a handler that was never added swaps in the same list and the
		// loop ends.
		remove
		{
			EventHandler<Segment> current = messageReceived;
			EventHandler<Segment> previous;
			do
			{
				previous = current;
				// Removing the last handler makes Delegate.Remove return null, which leaves the
				// field empty again.
				EventHandler<Segment> reduced = (EventHandler<Segment>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref messageReceived, reduced, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Connected stores its subscribers in the field named closed. Anything that raises through
	/// closed therefore reaches Connected handlers.
	/// </summary>
	public event EventHandler Connected
	{
		add
		{
			EventHandler current = closed;
			EventHandler previous;
			do
			{
				previous = current;
				// When no handler has been added yet, previous is null and Delegate.Combine
				// returns value alone.
				EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref closed, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler current = closed;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler reduced = (EventHandler)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref closed, reduced, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// RawFrameReceived keeps its subscribers in DataReceived2, using the same retry loop as the
	/// other two events.
	/// </summary>
	public event EventHandler<byte[]> RawFrameReceived
	{
		add
		{
			EventHandler<byte[]> current = DataReceived2;
			EventHandler<byte[]> previous;
			do
			{
				previous = current;
				EventHandler<byte[]> combined = (EventHandler<byte[]>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref DataReceived2, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<byte[]> current = DataReceived2;
			EventHandler<byte[]> previous;
			do
			{
				previous = current;
				EventHandler<byte[]> reduced = (EventHandler<byte[]>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref DataReceived2, reduced, previous);
			}
			while (current != previous);
		}
	}
}
