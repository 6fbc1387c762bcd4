/*
 * Keeps a cached table of ECU values in step with the device and reports it through ValueChanged.
 * OnStart opens the connection, reads the table once and announces it before calling Start2. Each
 * OnBeforeRun rereads the table and posts the event to the main thread when the table differs or
 * IsActive2 is false. SetValueAt checks its input and queues an action that writes the value to
 * ROM and patches the cached entry. OnStop stops the dispatcher before it drops the reader and
 * closes the connection.
 */
using System;
using System.Threading;

internal class ValueModel : BackgroundDispatcher
{
    private RomPatchReader romReader;
    private KeyBlock currentBlock;
    /// <summary>
    /// Sized to the subkey count at start; only its Length is read, as the upper bound in
    /// SetValueAt.
    /// </summary>
    private decimal[] values;
    private readonly ProtocolHandler2 protocol;
    private readonly EcuInfo2 ecuInfo;
    private System.EventHandler<KeyBlock> valueChanged;

    private ProtocolHandler2 Protocol
    {
        get { return protocol; }
    }

    private EcuInfo2 EcuInfo
    {
        get { return ecuInfo; }
    }

    public event System.EventHandler<KeyBlock> ValueChanged
    {
        add
        {
            // The add and remove loops retry CompareExchange until no other thread has replaced
            // the delegate between the read and the swap, so concurrent subscriptions are not
            // lost.
            System.EventHandler<KeyBlock> current = valueChanged;
            System.EventHandler<KeyBlock> previous;
            do
            {
                previous = current;
                var combined = (System.EventHandler<KeyBlock>)System.Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
            }
            while (current != previous);
        }

        remove
        {
            System.EventHandler<KeyBlock> current = valueChanged;
            System.EventHandler<KeyBlock> previous;
            do
            {
                previous = current;
                var reduced = (System.EventHandler<KeyBlock>)System.Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref valueChanged, reduced, previous);
            }
            while (current != previous);
        }
    }

    public ValueModel(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        ecuInfo = provider.EcmEntry;
        protocol = CreateRequest(EcuInfo);
    }

    protected override void OnStart()
    {
        base.OnStart();
        OpenConnection(EcuInfo, Protocol);
        romReader = new RomPatchReader(EcuInfo, Protocol);
        currentBlock = romReader.ReadValueTable();
        values = new decimal[currentBlock.Subkeys.Length];

        valueChanged?.Invoke(this, currentBlock);
        Start2();
    }

    protected override void OnStop()
    {
        Stop2();
        romReader = null;
        CloseConnection(EcuInfo, Protocol);
        base.OnStop();
    }

    public KeyBlock GetCurrent()
    {
        return currentBlock;
    }

    public void SetValueAt(decimal value, int index)
    {
        var update = new ValueUpdate();
        update.Owner = this;
        update.NewValue = value;
        update.Index = index;
        if (!IsActive)
        {
            throw new System.InvalidOperationException(StringTable.GetString(39771));
        }
        // Index is 1-based: with Length 4, index 4 passes and maps to ArrayIndex 3.
        if (update.Index > values.Length)
        {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(39787));
        }
        // The ROM write keeps the 1-based Index, while the cached Subkeys array uses ArrayIndex.
        update.ArrayIndex = update.Index - 1;

        EnqueueUnique(new System.Action(update.ApplyValue), StringTable.GetString(39778));
    }

    protected override void OnBeforeRun()
    {
        var raiser = new ChangeRaiser();
        raiser.Owner = this;
        raiser.Args = romReader.ReadValueTable();
        // When the table is unchanged and IsActive2 is true, no event is raised.
        bool changed = !raiser.Args.Equals(currentBlock);
        if (changed || !IsActive2)
        {
            currentBlock = raiser.Args;
            // The raiser holds the block read here, so handlers get this snapshot even if
            // currentBlock is replaced later.
            AppHost.RunOnMainThread(new System.Action(raiser.RaiseChanged));
        }
    }

    private sealed class ValueUpdate
    {
        public ValueModel Owner;
        public decimal NewValue;
        public int Index;
        public int ArrayIndex;

        public ValueUpdate()
        {
        }

        internal void ApplyValue()
        {
            Owner.romReader.WriteScaledValue(NewValue, Index);
            // Patching the cache lets GetCurrent show the write without a reread.
            Owner.currentBlock.Subkeys[ArrayIndex].Value = NewValue;
        }
    }

    private sealed class ChangeRaiser
    {
        public ValueModel Owner;
        public KeyBlock Args;

        public ChangeRaiser()
        {
        }

        internal void RaiseChanged()
        {
            Owner.valueChanged?.Invoke(Owner, Args);
        }
    }
}
