using System;
using System.Threading.Tasks;
using EvbeFen;

/// <summary>
/// The TCM tool's handler: reads the controller's clutch counters, oil temperature history, launch
/// count and stored warnings, writes the counters and resets the controller (twin of
/// TcmAdaptationService, on the protocol session).
/// </summary>
internal class TcmDataReader : Activatable
{
    public const int TimeoutMs = 600000;
    public const int MinOffset = -7;
    public const int MaxOffset = 7;

    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    public TcmDataReader(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.Tcm;
        session = CreateHandler(definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(definition, session);
    }

    protected override void OnLeft()
    {
        ExecuteFinally(definition, session);
        base.OnLeft();
    }

    public Task<TimingWindow> ReadVehicleInfoAsync() => Task.Run(ReadTemperatureHistory);

    public Task<WarningSummaryFlags> ReadStatusFlagsAsync() => Task.Run(ReadWarnings);

    public Task ResetEcuAsync() => Task.Run(ResetEcu);

    public Task<int> ReadChecksumAsync() => Task.Run(ReadLaunchCount);

    public Task<CounterBlock> ReadVersionAsync() => Task.Run(ReadCounters);

    public async Task WriteSegmentAsync(ByteCommand segment, int offset)
    {
        // Checked before Task.Run, so a bad offset throws to the caller before any request goes out.
        if (offset > MaxOffset || offset < MinOffset)
            throw new ArgumentOutOfRangeException(nameof(offset));
        // -7..7 goes as 1..15, so it fits one byte: 0 is sent as 8.
        await Task.Run(() => Send(new Request(59, new[] { (byte)segment, (byte)(offset + 8) })));
    }

    /// <summary>
    /// Sets all four counters back to 0, reading them before and after.
    /// </summary>
    public async Task EraseAsync()
    {
        await ReadVersionAsync();
        await WriteSegmentAsync(ByteCommand.Command1, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ByteCommand.Command2, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ByteCommand.Command3, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ByteCommand.Command4, 0);
        await ReadVersionAsync();
    }

    /// <summary>
    /// Runs the controller's learning routine, waiting up to ten minutes for it to finish.
    /// </summary>
    public Task ProgramAsync() => Task.Run(Program);

    private TimingWindow ReadTemperatureHistory()
    {
        try
        {
            session.WriteValue16OrThrow(192);
            byte[] response = session.ReadValue33Data(2);
            if (response.Length != 82 && response.Length != 79)
                throw new Exception("Invalid Flash Counter response length!");
            return new TimingWindow
            {
                Start = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 43),
                Stop = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 46),
                Step = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 49),
                Timeout = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 52),
                Retry = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 55),
            };
        }
        finally
        {
            session.WriteValue16OrThrow(150 - 21);
        }
    }

    private WarningSummaryFlags ReadWarnings()
    {
        session.WriteValue16OrThrow(192);
        byte[] response = session.ReadValue33Data(12);
        if (response.Length != 2)
            throw new Exception("Invalid UDS Checksum response length!");
        byte high = response[0];
        byte low = response[1];
        // The high byte's bits 7..0 are Flag1..Flag8, the low byte's bits 4..0 Flag9..Flag13.
        return new WarningSummaryFlags
        {
            Flag1 = EndianBitConverter.IsBitSet(high, 7),
            Flag2 = EndianBitConverter.IsBitSet(high, 6),
            Flag3 = EndianBitConverter.IsBitSet(high, 5),
            Flag4 = EndianBitConverter.IsBitSet(high, 4),
            Flag5 = EndianBitConverter.IsBitSet(high, 3),
            Flag6 = EndianBitConverter.IsBitSet(high, 2),
            Flag7 = EndianBitConverter.IsBitSet(high, 1),
            Flag8 = EndianBitConverter.IsBitSet(high, 0),
            Flag9 = EndianBitConverter.IsBitSet(low, 4),
            Flag10 = EndianBitConverter.IsBitSet(low, 3),
            Flag11 = EndianBitConverter.IsBitSet(low, 2),
            Flag12 = EndianBitConverter.IsBitSet(low, 1),
            Flag13 = EndianBitConverter.IsBitSet(low, 0),
        };
    }

    private void ResetEcu()
    {
        session.WriteValue16OrThrow(150 - 21);
        session.ExecuteData(59, 7);
    }

    private int ReadLaunchCount()
    {
        session.WriteValue16OrThrow(192);
        byte[] response = session.ReadValue33Data(2);
        if (response.Length != 82 && response.Length != 79)
            throw new Exception("Invalid Seed-to-Key Counter response length!");
        return response[0x3F];
    }

    private CounterBlock ReadCounters()
    {
        byte[] response = session.ReadValue33Data(15);
        if (response.Length != 5)
            throw new Exception("Invalid Wheel Cal Counter response length!");
        // Subtracting 8 undoes the +8 of WriteSegmentAsync.
        return new CounterBlock
        {
            Counter1 = response[0] - 8,
            Counter2 = response[1] - 8,
            Counter3 = response[2] - 8,
            Counter4 = response[3] - 8,
        };
    }

    private void Program()
    {
        SendActivation();
        SendActivation();
        WaitForAcknowledge(7, TimeoutMs);
        SendActivation();
        SendActivation();
        session.WriteValue16OrThrow(150 - 21);
    }

    private void SendActivation()
    {
        Send(new Request(0x3e, new byte[] { 0x01 }));
    }

    /// <summary>
    /// Starts the routine, then polls while the unit echoes it with 0x01; only a final reply of the
    /// routine followed by 0x02 passes.
    /// </summary>
    private void WaitForAcknowledge(byte routine, int timeoutMs)
    {
        Reply response = Send(new Request(0x31, new byte[] { routine, 0x00 }));
        DateTime start = DateTime.Now;
        while (response.Payload.Length >= 2 && response.Payload[0] == routine && response.Payload[1] == 0x01)
        {
            if (DateTime.Now.Subtract(start).TotalMilliseconds >= timeoutMs)
                throw new Exception("The controller did not finish the routine in time");
            response = Send(new Request(0x31, new byte[] { routine, 0x01 }));
        }
        if (response.Payload.Length < 2 || response.Payload[0] != routine || response.Payload[1] != 0x02)
            throw new Exception("The controller did not finish the routine in time");
    }

    private Reply Send(Request request)
    {
        RegisterId status = session.SendAndReceive(request, out Reply reply);
        if (status != 0)
            throw ProtocolSession.CreateError(status);
        return reply;
    }
}
