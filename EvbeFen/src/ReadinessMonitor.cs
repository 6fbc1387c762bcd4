/*
 * Reads OBD mode 01 readiness data from the engine entry and publishes it as a list of monitor
 * entries with their status. Starting opens the connection and probes, once per start, which PIDs
 * the engine supports; this sets flagA (PID 0x01 supported) and flagB (PID 0x41 supported). Each
 * run then reads PID 0x01, and PID 0x41 when flagB is set, decodes the bits into EntryInfo items,
 * and raises Changed on the main thread.
 */
using System;
using System.Collections.Generic;
using EvbeFen;

internal class ReadinessMonitor : BackgroundDispatcher
{
    /// <summary>
    /// Index i names the monitor tested by bits i and 4+i of status byte B, for i from 0 to 2.
    /// </summary>
    private static readonly string[] ContinuousMonitorNames = new string[]
    {
        StringTable.GetString(40791),
        StringTable.GetString(40783),
        StringTable.GetString(40846)
    };

    /// <summary>
    /// Index i names the monitor tested by bit i of status bytes C and D, for i from 0 to 7.
    /// </summary>
    private static readonly string[] NonContinuousMonitorNames = new string[]
    {
        StringTable.GetString(40917),
        StringTable.GetString(40952),
        StringTable.GetString(40452),
        StringTable.GetString(40535),
        StringTable.GetString(40602),
        StringTable.GetString(40703),
        StringTable.GetString(40221),
        StringTable.GetString(40296)
    };

    private bool flagA;
    private bool flagB;
    private readonly ProtocolHandler2 handler;
    private readonly EcuInfo2 ecu;

    private ProtocolHandler2 Handler => handler;

    private EcuInfo2 Ecu => ecu;

    public bool FlagA => flagA;

    public bool FlagB => flagB;

    public event EventHandler<ChangedEventArgs> Changed;

    public ReadinessMonitor(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        ecu = provider.EcmEntry;
        handler = CreateRequest(Ecu, ReadContext.ObdReadiness);
    }

    protected override void OnStart()
    {
        base.OnStart();

        OpenConnection(Ecu, Handler);

        ProbeSupportedPids();

        Start2();
    }

    /// <summary>
    /// Teardown runs in the reverse order of OnStart, so the connection closes only after Stop2.
    /// </summary>
    protected override void OnStop()
    {
        Stop2();

        CloseConnection(Ecu, Handler);

        base.OnStop();
    }

    /// <summary>
    /// Follows the chain of support bitmaps and stops at the first failed, short or unsupported
    /// step, so both flags stay false unless proven. In the 0x00 bitmap, bit 31 flags PID 0x01 and
    /// bit 0 flags the next bitmap, 0x20. In the 0x40 bitmap, bit 31 flags PID 0x41.
    /// </summary>
    private void ProbeSupportedPids()
    {
        if (Handler.TryExchangeByteCommand(1, 0x00, out byte[] supported00) == FaultCode.None && supported00.Length == 4)
        {
            uint bits00 = EndianBitConverter.ToUInt32(supported00, Endian.Big, 0);

            flagA = EndianBitConverter.IsBitSet(bits00, 31);

            if (!EndianBitConverter.IsBitSet(bits00, 0))
                return;

            if (Handler.TryExchangeByteCommand(1, 0x20, out byte[] supported20) == FaultCode.None && supported20.Length == 4)
            {
                uint bits20 = EndianBitConverter.ToUInt32(supported20, Endian.Big, 0);

                if (!EndianBitConverter.IsBitSet(bits20, 0))
                    return;

                if (Handler.TryExchangeByteCommand(1, 0x40, out byte[] supported40) == FaultCode.None && supported40.Length == 4)
                {
                    uint bits40 = EndianBitConverter.ToUInt32(supported40, Endian.Big, 0);

                    flagB = EndianBitConverter.IsBitSet(bits40, 31);
                }
            }
        }
    }

    /// <summary>
    /// Without PID 0x01 support this does nothing. Any failed or short reply posts a message and
    /// skips the update.
    /// </summary>
    protected override void OnBeforeRun()
    {
        if (!flagA)
            return;

        FaultCode result = Handler.TryExchangeByteCommand(1, 0x01, out byte[] status);
        if (result != FaultCode.None || status.Length != 4)
        {
            RaiseMessage(StringTable.GetString(39043));
            return;
        }

        byte statusA = status[0];
        byte statusB = status[1];
        byte statusC = status[2];
        byte statusD = status[3];

        // These stay zero when PID 0x41 is not read, so every right state becomes Unset.
        byte cycleB = 0;
        byte cycleC = 0;
        byte cycleD = 0;

        if (flagB)
        {
            result = Handler.TryExchangeByteCommand(1, 0x41, out byte[] cycle);
            if (result != FaultCode.None || cycle.Length != 4)
            {
                RaiseMessage(StringTable.GetString(39043));
                return;
            }

            cycleB = cycle[1];
            cycleC = cycle[2];
            cycleD = cycle[3];
        }

        // For example, statusA 0x83 gives milOn true and dtcCount 3. The count ranges from 0 to
        // 127.
        bool milOn = EndianBitConverter.IsBitSet(statusA, 7);
        int dtcCount = statusA & 0x7F;

        var entries = new List<EntryInfo>();

        for (int i = 0; i < 3; i++)
        {
            bool supported = EndianBitConverter.IsBitSet(statusB, i);
            // A set bit means the test is not complete, so it is inverted. For example, statusB
            // 0x11 marks monitor 0 as supported and incomplete, so left is Off.
            bool complete = !EndianBitConverter.IsBitSet(statusB, 4 + i);
            bool enabledThisCycle = EndianBitConverter.IsBitSet(cycleB, i);
            bool completeThisCycle = !EndianBitConverter.IsBitSet(cycleB, 4 + i);

            // Unsupported monitors are left out, so the list may be shorter than the name tables.
            if (supported)
            {
                ItemState left = complete ? ItemState.On : ItemState.Off;
                ItemState right = enabledThisCycle
                    ? (completeThisCycle ? ItemState.On : ItemState.Off)
                    : ItemState.Unset;

                entries.Add(new EntryInfo(ContinuousMonitorNames[i], left, right));
            }
        }

        for (int i = 0; i < 8; i++)
        {
            bool supported = EndianBitConverter.IsBitSet(statusC, i);
            bool complete = !EndianBitConverter.IsBitSet(statusD, i);
            bool enabledThisCycle = EndianBitConverter.IsBitSet(cycleC, i);
            bool completeThisCycle = !EndianBitConverter.IsBitSet(cycleD, i);

            if (supported)
            {
                ItemState left = complete ? ItemState.On : ItemState.Off;
                ItemState right = enabledThisCycle
                    ? (completeThisCycle ? ItemState.On : ItemState.Off)
                    : ItemState.Unset;

                entries.Add(new EntryInfo(NonContinuousMonitorNames[i], left, right));
            }
        }

        var args = new ChangedEventArgs(entries, milOn, dtcCount);
        // The arguments are built on the calling thread, and only the event call is moved to the
        // main thread.
        AppHost.RunOnMainThread(() => Changed?.Invoke(this, args));
    }

    /// <summary>
    /// IsActive holds the MIL bit, and Level holds the DTC count from status byte A.
    /// </summary>
    public class ChangedEventArgs
    {
        public IReadOnlyList<EntryInfo> Entries { get; }

        public bool IsActive { get; }

        public int Level { get; }

        public ChangedEventArgs(IReadOnlyList<EntryInfo> entries, bool isActive, int level)
        {
            Entries = entries;
            IsActive = isActive;
            Level = level;
        }
    }

    /// <summary>
    /// Left is the completion state from PID 0x01. Right is the current drive-cycle state from PID
    /// 0x41, and it is Unset when that monitor is not enabled or the PID was not read.
    /// </summary>
    public struct EntryInfo
    {
        public string Name { get; }

        public ItemState Left { get; }

        public ItemState Right { get; }

        public EntryInfo(string name, ItemState left, ItemState right)
        {
            Name = name;
            Left = left;
            Right = right;
        }
    }

    public enum ItemState
    {
        Unset = 0,
        Off = 1,
        On = 2
    }
}
