/*
 * Keeps a cached copy of a control unit's status flags in step with the unit and tells subscribers
 * when they change. Starting builds a reader, takes a first reading, opens the connection, raises
 * the event once and then calls Start2; stopping undoes these steps in reverse. Each background
 * pass re-reads the flags and raises the event on the main thread when they differ. SetEnabled
 * queues a write to the unit.
 */
using System;
using System.Threading;

internal class SyncedItemHost : BackgroundDispatcher
{
    private StatusFlags currentFlags;
    
    private RomPatchReader reader;
    private readonly ProtocolHandler2 handler;
    private readonly EcuInfo2 ecuInfo;
    
    private EventHandler<StatusFlags> stateChanged;

    private ProtocolHandler2 Handler 
    {
        get
        {
            return handler;
        }
    }
    
    private EcuInfo2 EcuInfo
    {
        get
        {
            return ecuInfo;
        }
    }
    
    /// <summary>
    /// Both accessors retry their compare-and-swap whenever another thread replaced the delegate in
    /// between, so no subscription is lost without a lock.
    /// </summary>
    public event EventHandler<StatusFlags> StateChanged2
    {
        add
        {
            EventHandler<StatusFlags> combined = null;
            EventHandler<StatusFlags> current = stateChanged;
            EventHandler<StatusFlags> original;
            do
            {
                original = current;
                combined = (EventHandler<StatusFlags>) Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref stateChanged, combined, original);
            }while (current != original);
        }
        remove
        {
            EventHandler<StatusFlags> combined = null;
            EventHandler<StatusFlags> current = stateChanged;
            EventHandler<StatusFlags> original;
            do
            {
                original = current;
                combined = (EventHandler<StatusFlags>) Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref stateChanged, combined, original);
            }
            while (current != original);
        }
    }

    public SyncedItemHost(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        ecuInfo = provider.EcmEntry;
        handler = CreateRequest(EcuInfo);
    }
    
    protected override void OnStart()
    {
        base.OnStart();
        reader = new RomPatchReader(EcuInfo, Handler);
        // The state is read before OpenConnection so subscribers get the control unit's value
        // as it was at start.
        currentFlags = reader.ReadStatusFlags();
        OpenConnection(EcuInfo, Handler);

        // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
        // check and the call.
        EventHandler<StatusFlags> eventHandler = stateChanged;
        if (eventHandler != null)
        {
            eventHandler.Invoke(this, currentFlags);
        }

        Start2();
    }
    
    protected override void OnStop()
    {
        Stop2();
        reader = null;
        CloseConnection(EcuInfo, Handler);
        base.OnStop();
    }
    
    public StatusFlags GetCurrentArgs()
    {
        return currentFlags;
    }
    
    /// <summary>
    /// The cache changes only after WriteStatusFlag returns, so a write that throws leaves it
    /// unchanged.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (!IsActive)
        {
            throw new InvalidOperationException(StringTable.GetString(38934));
        }
        EnqueueUnique(() =>
        {
            reader.WriteStatusFlag(enabled);
            currentFlags.Flag = enabled;
        }, StringTable.GetString(38950));
    }
    
    protected override void OnBeforeRun()
    {
        StatusFlags flags = reader.ReadStatusFlags();
        // The event also fires while IsActive2 is false, even if the flags are unchanged.
        if (!flags.Equals(currentFlags) || !IsActive2)
        {
            currentFlags = flags;
            // The callback uses the flags captured in this pass, because a later pass may replace
            // the field before the main thread runs it.
            AppHost.RunOnMainThread(()
                => 
                {
                    EventHandler<StatusFlags> eventHandler = stateChanged;
                    if (eventHandler == null)
                    {
                        return;
                    }
                    eventHandler.Invoke(this, flags);
                });
        }
    }
}
