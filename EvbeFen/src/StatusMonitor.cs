/*
 * Polls a status record through a protocol session and publishes the decoded items to subscribers.
 * Entering runs the definition's probe, reads capability flags once through ReadFlags, then starts
 * the worker; leaving stops the worker before the finalizing step. Each OnRun reads a four-byte
 * status record, and a second fault record when the faulted flag is set. It decodes their bits
 * into StatusItem entries with primary and secondary states and posts the result to the
 * dispatcher, which raises StatusChanged. The two flags are written by ReadFlags and read by
 * OnRun.
 */
using System;
using System.Collections.Generic;
using EvbeFen;

internal class StatusMonitor : QueuedWorker
{
    /// <summary>
    /// Taken from bit 31 of the first capability word; while false, OnRun publishes nothing.
    /// </summary>
    private bool isActive3;

    /// <summary>
    /// Set only when all three chained capability reads succeed; it enables the second record read
    /// in OnRun.
    /// </summary>
    private bool isFaulted;

    private readonly ProtocolSession session;

    private readonly EcuDefinition definition;

    private ProtocolSession Session => session;

    private EcuDefinition Definition => definition;

    public bool IsActive3 => isActive3;

    public bool IsFaulted => isFaulted;

    public event EventHandler<StatusChangedEventArgs> StatusChanged;

    public StatusMonitor(IEcuConnection connection, EcuProfile profile)
        : base(connection, profile)
    {
        definition = profile.Ecm;
        session = CreateHandler(Definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(Definition, Session);
        // Flags are read before StartWorker, so OnRun never runs with unread flags.
        ReadFlags();
        StartWorker();
    }

    protected override void OnLeft()
    {
        // Teardown reverses the entry order: the worker stops before ExecuteFinally.
        StopWorker();
        ExecuteFinally(Definition, Session);
        base.OnLeft();
    }

    private void ReadFlags()
    {
        // Each read must return exactly four bytes; on a failed or short read the method returns
        // early and leaves any flag not yet set unchanged.
        RegisterId status = Session.Execute(1, 0, out var data);
        if (status != RegisterId.Ok || data.Length != 4)
        {
            return;
        }
        uint num = EndianConverter.ReadUInt32Alt(data, Endian.Big, 0);
        isActive3 = EndianConverter.TestBit(num, 31);
        // Bit 0 of each word gates the next read, in the order 0, 32, 64.
        if (!EndianConverter.TestBit(num, 0))
        {
            return;
        }
        if (Session.Execute(1, 32, out var data2) != RegisterId.Ok || data2.Length != 4)
        {
            return;
        }
        if (!EndianConverter.TestBit(EndianConverter.ReadUInt32Alt(data2, Endian.Big, 0), 0))
        {
            return;
        }
        if (Session.Execute(1, 64, out var data3) != RegisterId.Ok || data3.Length != 4)
        {
            return;
        }
        uint num3 = EndianConverter.ReadUInt32Alt(data3, Endian.Big, 0);
        isFaulted = EndianConverter.TestBit(num3, 31);
    }

    protected override void OnRun()
    {
        PublishClosure closure = new PublishClosure();
        closure.Owner = this;
        if (!isActive3)
        {
            return;
        }
        // A failed or short read raises an error and posts no event.
        RegisterId status = Session.Execute(1, 1, out var data);
        if (status != RegisterId.Ok || data.Length != 4)
        {
            RaiseError(ResourceText.GetString(26765));
            return;
        }
        byte b = data[0];
        byte continuous = data[1];
        byte supported = data[2];
        byte incomplete = data[3];
        byte faultContinuous = 0;
        byte faultSupported = 0;
        byte faultIncomplete = 0;
        // Without the faulted flag the fault bytes stay zero, so every secondary state below is
        // Unknown.
        if (isFaulted)
        {
            if (Session.Execute(1, 65, out var data2) != RegisterId.Ok || data2.Length != 4)
            {
                RaiseError(ResourceText.GetString(26765));
                return;
            }
            faultContinuous = data2[1];
            faultSupported = data2[2];
            faultIncomplete = data2[3];
        }
        // Bit 7 of the first byte gives IsComplete and the low seven bits give Level; for example,
        // 0x83 gives true and 3.
        bool num = EndianConverter.TestBit(b, 7);
        int b2 = b & 0x7F;
        List<StatusItem> list = new List<StatusItem>();
        // Bits 0–2 mark which continuous items are present, and bits 4–6 are set when an item is
        // not Active. For example, 0x15 adds item 0 as Normal, adds item 2 as Active and skips
        // item 1.
        for (int i = 0; i < 3; i++)
        {
            bool present = EndianConverter.TestBit(continuous, i);
            bool flag = !EndianConverter.TestBit(continuous, 4 + i);
            bool flag2 = EndianConverter.TestBit(faultContinuous, i);
            bool flag3 = !EndianConverter.TestBit(faultContinuous, 4 + i);
            if (!present)
            {
                continue;
            }
            string text = continuousNames[i];
            ItemState primary = (flag ? ItemState.Active : ItemState.Normal);
            // The fault record is decoded the same way, except that a clear presence bit there
            // gives Unknown rather than skipping the item.
            ItemState secondary = (flag2 ? (flag3 ? ItemState.Active : ItemState.Normal) : ItemState.Unknown);
            list.Add(new StatusItem(text, primary, secondary));
        }
        // Each set bit in the supported byte adds an item, which is Active when its incomplete bit
        // is clear.
        for (int j = 0; j < 8; j++)
        {
            bool num3 = EndianConverter.TestBit(supported, j);
            bool flag = !EndianConverter.TestBit(incomplete, j);
            bool flag2 = EndianConverter.TestBit(faultSupported, j);
            bool flag3 = !EndianConverter.TestBit(faultIncomplete, j);
            if (!num3)
            {
                continue;
            }
            string text2 = nonContinuousNames[j];
            ItemState itemState2 = (flag ? ItemState.Active : ItemState.Normal);
            ItemState itemState3 = (flag2 ? (flag3 ? ItemState.Active : ItemState.Normal) : ItemState.Unknown);
            list.Add(new StatusItem(text2, itemState2, itemState3));
        }
        closure.Args = new StatusChangedEventArgs(list, num, b2);
        // The raise is handed to the dispatcher, so handlers run there and not on the worker.
        Dispatcher.Post(closure.RaiseStatusChanged);
    }

    /// <summary>
    /// Array indexes match the bit positions tested in OnRun.
    /// </summary>
    private static readonly string[] continuousNames = new string[3] { ResourceText.GetString(26741), ResourceText.GetString(26733), ResourceText.GetString(26713) };

    private static readonly string[] nonContinuousNames = new string[8] { ResourceText.GetString(26689), ResourceText.GetString(26680), ResourceText.GetString(26664), ResourceText.GetString(26653), ResourceText.GetString(26624), ResourceText.GetString(27113), ResourceText.GetString(27111), ResourceText.GetString(27082) };

    public class StatusChangedEventArgs
    {
        private readonly IReadOnlyList<StatusItem> items;

        private readonly bool isComplete;

        private readonly int level;

        public IReadOnlyList<StatusItem> Items => items;

        public bool IsComplete => isComplete;

        public int Level => level;

        public StatusChangedEventArgs(IReadOnlyList<StatusItem> items, bool isComplete, int level)
        {
            this.items = items;
            this.isComplete = isComplete;
            this.level = level;
        }
    }

    public struct StatusItem
    {
        private readonly string name;

        private readonly ItemState primary;

        private readonly ItemState secondary;

        public readonly string Name => name;

        public readonly ItemState Primary => primary;

        public readonly ItemState Secondary => secondary;

        public StatusItem(string name, ItemState primary, ItemState secondary)
        {
            this.name = name;
            this.primary = primary;
            this.secondary = secondary;
        }
    }

    /// <summary>
    /// Carries the owner and arguments into the posted delegate; the handler is read when the
    /// delegate runs, not when it is posted.
    /// </summary>
    private sealed class PublishClosure
    {
        public StatusMonitor Owner;

        public StatusChangedEventArgs Args;

        internal void RaiseStatusChanged()
        {
            EventHandler<StatusChangedEventArgs> eventHandler = Owner.StatusChanged;
            if (eventHandler != null)
            {
                eventHandler(Owner, Args);
            }
        }
    }

    /// <summary>
    /// Unknown appears only as a secondary state, when the fault record does not mark the item as
    /// present.
    /// </summary>
    public enum ItemState
    {
        Unknown,
        Normal,
        Active
    }
}
