using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvbeFen;

class TcmAdaptationService : EcuService
{
    public const int TimeoutMs = 600000;
    public const int MinOffset = -7;
    public const int MaxOffset = 7;

    readonly ProtocolHandler2 _handler;
    readonly EcuInfo2 _ecuInfo;

    ProtocolHandler2 Handler => _handler;
    EcuInfo2 EcuInfo => _ecuInfo;

    public TcmAdaptationService(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        _ecuInfo = provider.TcmEntry;
        _handler = CreateRequest(EcuInfo);
    }

    protected override void OnStart()
    {
        // The base activation runs before the handler is registered.
        base.OnStart();
        OpenConnection(EcuInfo, Handler);
    }

    protected override void OnStop()
    {
        // This step is the reverse of OnActivated: the handler is released before the base
        // deactivates.
        CloseConnection(EcuInfo, Handler);
        base.OnStop();
    }

    public async Task<TimingParams> ReadEcuInfoAsync()
    {
        return await Task.Run(ReadTimingParams);
    }

    public async Task<FlagSet> ReadCalibrationAsync()
    {
        return await Task.Run(ReadFlagSet);
    }

    public async Task ResetEcuAsync()
    {
        await Task.Run(ResetEcu);
    }

    public async Task<int> ReadFlagAsync()
    {
        return await Task.Run(ReadFlag);
    }

    public async Task<RangeValues> ReadVersionAsync()
    {
        return await Task.Run(ReadRangeValues);
    }

    public async Task WriteSegmentAsync(ProtocolCode segment, int offset)
    {
        // Checked before Task.Run, so a bad offset throws to the caller before any request goes
        // out.
        if (offset > MaxOffset || offset < MinOffset)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(38161));
        }
        await Task.Run(
            () =>
            {
                // Shifts the allowed range -7..7 to 1..15 so it fits one byte, e.g. -7 sends 1, 0
                // sends 8 and 7 sends 15.
                var value = offset + 8;
                EnsureConnected();
                var request = new Request(
                    59,
                    new[]
                    {
                                (byte)segment,
                                (byte)value
                    }
                    );
                Handler.SendAndReceive(request);
            }
            );
    }

    public async Task FlashFirmwareAsync()
    {
        // Reads the ranges before and after the writes. Each write of offset 0 sends a raw 8, and
        // there is a 100 ms pause between writes.
        await ReadVersionAsync();
        await WriteSegmentAsync(ProtocolCode.Kwp, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ProtocolCode.Uds, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ProtocolCode.Can, 0);
        await Task.Delay(100);
        await WriteSegmentAsync(ProtocolCode.Kline, 0);
        await ReadVersionAsync();
    }

    public async Task ApplyPatchAsync()
    {
        await Task.Run(ApplyPatch);
    }

    public async Task<int> ReadStatusAsync()
    {
        return await Task.Run(ReadStatus);
    }

    void EnsureConnected()
    {
        // A message for this ECU and handler is built and validated before every write, reset or
        // patch.
        var validator = new RangeFrameValidator(5, 1);
        var message = new Message(EcuInfo, Handler);
        validator.Validate(message);
    }

    TimingParams ReadTimingParams()
    {
        var result = new TimingParams();
        try
        {
            Handler.SetValue16(192);
            var response = Handler.ExchangeByteCommand(33, 2);
            // Both 79 and 82 byte replies are accepted, and every field offset read below lies
            // inside the shorter one.
            if (response.Length != 82 && response.Length != 79)
            {
                throw new Exception("Invalid Flash Counter response length!");
            }
            result.Min = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 43);
            result.Step = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 49);
            result.Max = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 46);
            result.Window = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 52);
            result.Offset = (int)EndianBitConverter.ToUInt24(response, Endian.Big, 55);
            return result;
        }
        finally
        {
            // Runs even when the length check throws, so the handler always goes back to 129 (150
            // - 21) after this read.
            Handler.SetValue16(150 - 21);
        }
    }

    FlagSet ReadFlagSet()
    {
        Handler.SetValue16(192);

        var result = new FlagSet();
        var response = Handler.ExchangeByteCommand(33, 12);
        if (response.Length != 2)
        {
            throw new Exception("Invalid UDS Checksum response length!");
        }
        var high = response[0];
        var low = response[1];
        // The high byte maps bits 7..0 to Flag1..Flag8, and the low byte maps bits 4..0 to
        // Flag9..Flag13. Bits 7..5 of the low byte are not read.
        result.Flag4 = EndianBitConverter.IsBitSet(high, 4);
        result.Flag5 = EndianBitConverter.IsBitSet(high, 3);
        result.Flag6 = EndianBitConverter.IsBitSet(high, 2);
        result.Flag1 = EndianBitConverter.IsBitSet(high, 7);
        result.Flag2 = EndianBitConverter.IsBitSet(high, 6);
        result.Flag3 = EndianBitConverter.IsBitSet(high, 5);
        result.Flag7 = EndianBitConverter.IsBitSet(high, 1);
        result.Flag8 = EndianBitConverter.IsBitSet(high, 0);
        result.Flag9 = EndianBitConverter.IsBitSet(low, 4);
        result.Flag10 = EndianBitConverter.IsBitSet(low, 3);
        result.Flag11 = EndianBitConverter.IsBitSet(low, 2);
        result.Flag12 = EndianBitConverter.IsBitSet(low, 1);
        result.Flag13 = EndianBitConverter.IsBitSet(low, 0);
        return result;
    }

    void ResetEcu()
    {
        EnsureConnected();
        Handler.SetValue16(150 - 21);
        Handler.ExchangeByteCommand(59, 7);
    }

    int ReadFlag()
    {
        Handler.SetValue16(192);

        var response = Handler.ExchangeByteCommand(33, 2);
        if (response.Length != 82 && response.Length != 79)
        {
            throw new Exception("Invalid Seed-to-Key Counter response length!");
        }
        // Byte 0x3F (63) lies inside both accepted reply lengths.
        return response[0x3F];
    }

    RangeValues ReadRangeValues()
    {
        var response = Handler.ExchangeByteCommand(33, 15);
        // Exactly five bytes are required, but only the first four are decoded.
        if (response.Length != 5)
        {
            throw new Exception("Invalid Wheel Cal Counter response length!");
        }
        // Subtracting 8 undoes the +8 encoding used by WriteSegmentAsync, so a raw byte of 8 reads
        // back as 0.
        return new RangeValues
        {
            Start = response[0] - 8,
            End = response[1] - 8,
            Low = response[2] - 8,
            High = response[3] - 8
        };
    }

    void ApplyPatch()
    {
        EnsureConnected();
        SendActivation(Handler);
        SendActivation(Handler);
        // TimeoutMs is 600000 ms, which is ten minutes.
        WaitForAcknowledge(Handler, 7, TimeoutMs);
        SendActivation(Handler);
        SendActivation(Handler);
        Handler.SetValue16(150 - 21);
    }

    int ReadStatus()
    {
        try
        {
            Handler.SetValue16(192);
            var response = Handler.ExchangeByteCommand(33, 2);
            // As in ReadFlag, both 79 and 82 byte replies are accepted here.
            if (response.Length != 82 && response.Length != 79)
            {
                throw new Exception("Invalid Seed-to-Key Counter response length!");
            }
            return response[0x3F];
        }
        finally
        {
            Handler.SetValue16(150 - 21);
        }
    }
}
