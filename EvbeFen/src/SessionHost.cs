/*
 * Keeps a session's feature switch state in step between the ECU and its listeners. On start it
 * opens the connection, builds a RomPatchReader, reads the switch pair once, raises Changed with
 * it and then calls Start2. Before each run it reads the switch again and raises Changed on the
 * main thread when the value differs or IsActive2 is false. Resume and Suspend write the switch on
 * or off, locking the reader that the polling read also locks.
 */
using System;
using System.Threading;

internal class SessionHost : BackgroundDispatcher {
    private RomPatchReader reader;
    private FlagPair currentArgs;
    private readonly ProtocolHandler2 protocolHandler;
    private readonly EcuInfo2 ecuInfo;
    private EventHandler<FlagPair> changed;

    private ProtocolHandler2 ProtocolHandler {
        get { return protocolHandler; }
    }

    private EcuInfo2 EcuInfo {
        get { return ecuInfo; }
    }

    /// <summary>
    /// The add and remove accessors swap the delegate with a compare-exchange loop that retries
    /// whenever another thread replaced the field between the read and the swap, so no subscription
    /// is lost.
    /// </summary>
    public event EventHandler<FlagPair> Changed {
        add {
            EventHandler<FlagPair> current = changed;
            EventHandler<FlagPair> previous;
            do {
                previous = current;
                EventHandler<FlagPair> combined = (EventHandler<FlagPair>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref changed, combined, previous);
            } while (current != previous);
        }
        remove {
            EventHandler<FlagPair> current = changed;
            EventHandler<FlagPair> previous;
            do {
                previous = current;
                EventHandler<FlagPair> reduced = (EventHandler<FlagPair>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref changed, reduced, previous);
            } while (current != previous);
        }
    }

    public SessionHost(IEcuSession session, EcuProvider provider) : base(session, provider) {
        ecuInfo = provider.EcmEntry;
        protocolHandler = CreateRequest(EcuInfo);
    }

    protected override void OnStart() {
        base.OnStart();

        OpenConnection(EcuInfo, ProtocolHandler);
        reader = new RomPatchReader(EcuInfo, ProtocolHandler);
        currentArgs = reader.ReadFeatureSwitch();
        // This first Changed is raised on the thread running OnStart, while later ones are posted
        // to the main thread.
        changed?.Invoke(this, currentArgs);
        Start2();
    }

    protected override void OnStop() {
        // The stop steps reverse the start order, so the reader is cleared and the connection
        // closed only after Stop2.
        Stop2();

        reader = null;
        CloseConnection(EcuInfo, ProtocolHandler);
        base.OnStop();
    }

    public FlagPair GetCurrentArgs() {
        return currentArgs;
    }

    public void Resume() {
        if (!IsActive) {
            throw new InvalidOperationException(StringTable.GetString(39273));
        }
        // Locking the reader keeps this write from overlapping the read in OnBeforeRun.
        lock (reader) {
            reader.WriteFeatureSwitch(true);
        }
    }

    public void Suspend() {
        if (!IsActive) {
            throw new InvalidOperationException(StringTable.GetString(39355));
        }
        lock (reader) {
            reader.WriteFeatureSwitch(false);
        }
    }

    protected override void OnBeforeRun() {
        RomPatchReader currentReader = reader;
        FlagPair newArgs;
        lock (currentReader) {
            newArgs = reader.ReadFeatureSwitch();
        }

        // When the read equals currentArgs and IsActive2 is true, nothing is raised; otherwise
        // currentArgs is updated and the event is posted.
        if (!newArgs.Equals(currentArgs) || !IsActive2) {
            currentArgs = newArgs;
            // The lambda captures newArgs, so handlers get the value read here even if currentArgs
            // changes before the main thread runs it.
            AppHost.RunOnMainThread(() => changed?.Invoke(this, newArgs));
        }
    }
}
