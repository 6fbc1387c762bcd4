/*
 * Reads and clears diagnostic trouble codes on one ECU through a shared protocol handler. The
 * ECU's AccessMode picks the read routine and its ReadMode picks the clear routine. Each public
 * entry point checks a capability flag, replays an optional enter sequence, runs the chosen
 * routine, then replays an optional exit sequence whose errors are only logged. Read routines send
 * a service byte with optional parameters and split the response payload into fixed-size records.
 * The handler's ReadTimeout is shared state: reads change it temporarily and restore it in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

internal class EcuClient
{
    /// <summary>
    /// Handler used for every request; ClearOverKline and StopKlineCommunication cast it to
    /// DeviceSession, which throws InvalidCastException if it is another type.
    /// </summary>
    private readonly ProtocolHandler2 tool;
    private readonly EcuInfo2 ecu;

    public EcuClient(ProtocolHandler2 tool, EcuInfo2 ecu)
    {
        this.tool = tool;
        this.ecu = ecu;
    }

    /// <summary>
    /// Sets a 500 ms timeout for the whole read, and streamed reads raise it again while they
    /// collect frames. ExitExtSession is reached only when the selected routine returns, but the
    /// finally block restores the caller's timeout on every path.
    /// </summary>
    public TroubleCode[] ReadEcuData()
    {
        if (!ecu.SupportsRead)
            throw new Exception(StringTable.GetString(76157));

        int iO = tool.ReadTimeout;
        tool.ReadTimeout = 500;

        TroubleCode[] res;
        try
        {
            EnterExtSession();

            switch (ecu.AccessMode)
            {
                case ProfileCategory.StreamedMode3: res = RetrieveStreamedMode3(); break;
                case ProfileCategory.StreamedMode7: res = RetrieveStreamedMode7(); break;
                case ProfileCategory.Mode3: res = RetrieveMode3(); break;
                case ProfileCategory.Mode7: res = RetrieveMode7(); break;
                case ProfileCategory.ByGroup: res = RetrieveConfiguredGroup(); break;
                case ProfileCategory.ByStatus: res = RetrieveConfiguredStatus(); break;
                case ProfileCategory.ByStatusAndGroup: res = RetrieveConfiguredStatusAndGroup(); break;
                case ProfileCategory.Default: res = RetrieveConfiguredMask(); break;
                case ProfileCategory.Extended: res = RetrieveExtended(); break;
                case ProfileCategory.DrabetixGtrTpms: res = RetrieveDrabetixGtrTpms(); break;
                case ProfileCategory.TwoGroups: res = RetrieveTwoGroups(); break;
                default: throw new Exception(StringTable.GetString(76167));
            }

            ExitExtSession();
        }
        finally
        {
            tool.ReadTimeout = iO;
        }
        return res;
    }

    /// <summary>
    /// Needs SupportsWrite; the clear routine is chosen by ReadMode, and any exception from it
    /// propagates before ExitExtSession runs.
    /// </summary>
    public void RunActuatorTest()
    {
        if (!ecu.SupportsWrite)
            throw new Exception(StringTable.GetString(77623));

        EnterExtSession();
        switch (ecu.ReadMode)
        {
            case ProtocolType.Standard: ClearMode4(); break;
            case ProtocolType.GroupClear: ClearConfiguredGroup(); break;
            case ProtocolType.Restricted: ClearConfiguredGroup24(); break;
            case ProtocolType.DrabetixGtrTpms: ClearWithFallback(); break;
            case ProtocolType.KLine: ClearOverKline(); break;
            case ProtocolType.RepeatedClear: ClearRepeatedly(); break;
            default: throw new Exception(StringTable.GetString(77493));
        }
        ExitExtSession();
    }

    /// <summary>
    /// Only SlotFaultException is turned into false; other exceptions from the enter sequence or
    /// the probe propagate.
    /// </summary>
    public bool TryEnterSession()
    {
        if (!ecu.SupportsWrite)
            throw new Exception(StringTable.GetString(77511));

        try
        {
            EnterExtSession();

            bool ok;
            if (ecu.ReadMode == ProtocolType.KLine)
                ok = StopKlineCommunication();
            else
                ok = SendTesterPresent();

            ExitExtSession();
            return ok;
        }
        catch (SlotFaultException)
        {
            return false;
        }
    }

    /// <summary>
    /// A null enter sequence means the ECU needs no session setup, so nothing is sent.
    /// </summary>
    private void EnterExtSession()
    {
        var p = ecu.ChecksumSettings.EnterSequence;
        if (p == null)
            return;
        p.Replay(tool);
    }

    /// <summary>
    /// Failures are logged as warnings and swallowed so a failed exit never hides the result
    /// already obtained.
    /// </summary>
    private void ExitExtSession()
    {
        try
        {
            var p = ecu.ChecksumSettings.ExitSequence;
            if (p != null)
                p.Replay(tool);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(StringTable.GetString(77174) + ex.Message);
        }
    }

    /// <summary>
    /// Payload is a count byte followed by count big-endian 16-bit codes, e.g. {2, 0x01,0x23,
    /// 0x04,0x56} has length 5 = 1 + 2*2 and yields 0x0123 and 0x0456; {0} yields an empty array.
    /// </summary>
    private TroubleCode[] DecodeTwoByteCodes(byte[] p)
    {
        if (p.Length < 1)
            throw new Exception(StringTable.GetString(76815));

        int count = p[0];

        if (p.Length != 1 + count * 2)
            throw new Exception(StringTable.GetString(76861));

        var res = new TroubleCode[count];
        for (int i = 0; i < count; ++i)
        {
            ushort code = EndianBitConverter.ToUInt16(p, EvbeFen.Endian.Big, 1 + i * 2);
            res[i] = new TroubleCode(code, null);
        }
        return res;
    }

    /// <summary>
    /// Each record is three bytes: a big-endian code then one extra byte, e.g. {1, 0x12,0x34, 0x08}
    /// gives code 0x1234 with byte 0x08; length must be exactly 1 + 3*count.
    /// </summary>
    private TroubleCode[] DecodeThreeByteCodes(byte[] p)
    {
        if (p.Length < 1)
            throw new Exception(StringTable.GetString(76872));

        int count = p[0];
        if (p.Length != 1 + count * 3)
            throw new Exception(StringTable.GetString(76948));

        TroubleCode[] res = new TroubleCode[count];
        for (int i = 0; i < count; ++i)
        {
            ushort code = EndianBitConverter.ToUInt16(p, EvbeFen.Endian.Big, 1 + i * 3);
            byte b = p[1 + i * 3 + 2];
            res[i] = new TroubleCode(code, b);
        }
        return res;
    }

    private TroubleCode[] DecodeFourByteCodes(byte[] p, byte recordFormat)
    {
        if (p.Length < 1)
            throw new Exception(StringTable.GetString(70520));

        // Two leading bytes are skipped and the count comes from length, so leftover bytes are
        // ignored: length 10 gives (10-2)/4 = 2 records at offsets 2 and 6, and length 1 gives 0.
        int count = (p.Length - 2) / 4;
        TroubleCode[] res = new TroubleCode[count];
        for (int i = 0; i < count; ++i)
        {
            uint code = EndianBitConverter.ToUInt32(p, EvbeFen.Endian.Big, 2 + i * 4);
            // The status is the fourth byte of the record, which is also the lowest byte of the
            // 32-bit code read above.
            byte status = p[2 + i * 4 + 3];
            res[i] = new TroubleCode(code, recordFormat, status);
        }
        return res;
    }

    private TroubleCode[] RetrieveStreamedCodes(byte service)
    {
        List<TroubleCode> res = new List<TroubleCode>();

        // The request is sent once, and then the loop collects every frame that comes back.
        tool.EnsureValidRequest(new Request(service));
        var oldTimeout = tool.ReadTimeout;
        tool.ReadTimeout = 1000;
        try
        {
            int c = 0;
            FaultCode status;
            while (true)
            {
                status = tool.ReceiveAnyFrame(out Response rSp);
                // The first non-default status ends the stream, whether it comes from a timeout or
                // from the last frame.
                if (status != default(FaultCode))
                    break;
                c++;
                // Each frame carries exactly three big-endian codes, and zero codes are treated as
                // empty slots and dropped.
                if (rSp.Payload.Length != 6)
                    throw new Exception(StringTable.GetString(70645));
                ushort code1 = EndianBitConverter.ToUInt16(rSp.Payload, EvbeFen.Endian.Big, 0);
                ushort code2 = EndianBitConverter.ToUInt16(rSp.Payload, EvbeFen.Endian.Big, 2);
                ushort code3 = EndianBitConverter.ToUInt16(rSp.Payload, EvbeFen.Endian.Big, 4);
                if (code1 != 0) res.Add(new TroubleCode(code1, null));
                if (code2 != 0) res.Add(new TroubleCode(code2, null));
                if (code3 != 0) res.Add(new TroubleCode(code3, null));
            }

            // The read succeeds only if the stream ended with Fault1 after at least one frame;
            // otherwise the status is converted to an exception.
            if (status != FaultCode.Fault1 || c == 0)
                throw ProtocolHandler2.ToException(status);
        }
        finally
        {
            tool.ReadTimeout = oldTimeout;
        }

        return res.ToArray();
    }

    private TroubleCode[] RetrieveStreamedMode3()
    {
        return RetrieveStreamedCodes(3);
    }

    private TroubleCode[] RetrieveStreamedMode7()
    {
        return RetrieveStreamedCodes(7);
    }

    private TroubleCode[] RetrieveMode3()
    {
        var req = tool.SendAndReceive(new Request((byte)3));
        return DecodeTwoByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveMode7()
    {
        var req = tool.SendAndReceive(new Request((byte)7));
        return DecodeTwoByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveByGroup(byte group)
    {
        var req = tool.SendAndReceive(new Request((byte)19, new byte[] { group }));
        return DecodeTwoByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveConfiguredGroup()
    {
        // Single group byte from the ECU settings, sent as the only parameter of service 19.
        byte group = ecu.ChecksumSettings.CodeGroup;
        return RetrieveByGroup(group);
    }

    private TroubleCode[] RetrieveByStatus(ushort statusGroup)
    {
        // 16-bit status group sent big-endian, e.g. 0xFF00 becomes {0xFF, 0x00}.
        byte[] data = EndianBitConverter.GetBytes(statusGroup, EvbeFen.Endian.Big);
        var req = tool.SendAndReceive(new Request((byte)23, data));
        return DecodeThreeByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveConfiguredStatus()
    {
        ushort statusGroup = ecu.ChecksumSettings.StatusGroup;
        return RetrieveByStatus(statusGroup);
    }

    private TroubleCode[] RetrieveByStatusAndGroup(byte status, ushort group)
    {
        // Layout is {status, group high, group low}, e.g. status 0x08 and group 0x1234 give {0x08,
        // 0x12, 0x34}.
        byte[] data = new byte[3];
        data[0] = status;
        EndianBitConverter.PutUInt16(group, EvbeFen.Endian.Big, data, 1);
        var req = tool.SendAndReceive(new Request((byte)24, data));
        return DecodeThreeByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveConfiguredStatusAndGroup()
    {
        byte status = ecu.ChecksumSettings.StatusMask;
        ushort group = ecu.ChecksumSettings.GroupMask;
        return RetrieveByStatusAndGroup(status, group);
    }

    private TroubleCode[] RetrieveByMask(byte mask)
    {
        // The record format is read before the request and stored in every decoded code.
        byte recordFormat = ecu.ChecksumSettings.RecordFormat;
        byte[] data = new byte[2];
        // Fixed first byte 2, followed by the configured mask.
        data[0] = 2;
        data[1] = mask;
        var req = tool.SendAndReceive(new Request((byte)25, data));
        return DecodeFourByteCodes(req.Payload, recordFormat);
    }

    private TroubleCode[] RetrieveConfiguredMask()
    {
        byte mask = ecu.ChecksumSettings.ReportMask;
        return RetrieveByMask(mask);
    }

    private TroubleCode[] RetrieveExtended()
    {
        // Fixed parameters; the reply uses the three-byte record layout.
        byte[] data = new byte[] { 255, 0 };
        var req = tool.SendAndReceive(new Request((byte)163, data));
        return DecodeThreeByteCodes(req.Payload);
    }

    private TroubleCode[] RetrieveDrabetixGtrTpms()
    {
        try
        {
            // Tries the status query first and falls back to the mask query only on BusyException;
            // other errors propagate.
            return RetrieveByStatus(0xFF00);
        }
        catch (BusyException)
        {
            return RetrieveByMask(255);
        }
    }

    private TroubleCode[] RetrieveTwoGroups()
    {
        // Groups 129 and 130 are queried in order and concatenated, e.g. 2 and 3 codes give 5,
        // with the second group starting at index 2.
        var r1 = RetrieveByGroup(129);
        var r2 = RetrieveByGroup(130);
        TroubleCode[] res = new TroubleCode[r1.Length + r2.Length];
        Array.Copy(r1, 0, res, 0, r1.Length);
        Array.Copy(r2, 0, res, r1.Length, r2.Length);
        return res;
    }

    /// <summary>
    /// Only Fault9 and Fault11 are retried, up to 10 attempts with 1 s pauses between them: a
    /// persistent Fault9 makes 10 attempts and 9 pauses (~9 s) before throwing. Any other
    /// non-default status throws at once.
    /// </summary>
    private void SendWithRetry(Request request)
    {
        int attempts = 0;
        FaultCode status;
        while (true)
        {
            status = tool.TryExchange(request, out Response resp);
            attempts++;
            if (status == default(FaultCode))
                return;
            if (status != FaultCode.Fault9 && status != FaultCode.Fault11)
                break;
            if (attempts >= 10)
                break;
            Thread.Sleep(1000);
        }
        throw ProtocolHandler2.ToException(status);
    }

    private void ClearMode4()
    {
        SendWithRetry(new Request((byte)4));
    }

    private void ClearGroup(bool allGroups, ushort group)
    {
        // Clearing all groups sends service 20 with no parameters; otherwise the group follows as
        // two big-endian bytes, e.g. 0x1234 becomes {0x12, 0x34}.
        if (allGroups)
        {
            SendWithRetry(new Request((byte)20));
            return;
        }
        byte[] data = EndianBitConverter.GetBytes(group, EvbeFen.Endian.Big);
        SendWithRetry(new Request((byte)20, data));
    }

    private void ClearConfiguredGroup()
    {
        bool allGroups = ecu.ChecksumSettings.ClearAllGroups;
        ushort group = ecu.ChecksumSettings.ClearGroupId;
        ClearGroup(allGroups, group);
    }

    private void ClearGroup24(uint group)
    {
        // Group is written as three big-endian bytes, e.g. 0x0A0B0C gives {0x0A, 0x0B, 0x0C}.
        byte[] data = new byte[3];
        EndianBitConverter.PutUInt24(group, EvbeFen.Endian.Big, data, 0);
        SendWithRetry(new Request((byte)20, data));
    }

    private void ClearConfiguredGroup24()
    {
        uint group = ecu.ChecksumSettings.ClearGroupId24;
        ClearGroup24(group);
    }

    /// <summary>
    /// Only an OverflowException from the 16-bit form triggers the 24-bit form; other errors
    /// propagate.
    /// </summary>
    private void ClearWithFallback()
    {
        try
        {
            ClearConfiguredGroup();
        }
        catch (OverflowException)
        {
            ClearConfiguredGroup24();
        }
    }

    private void ClearOverKline()
    {
        // Switches the session to K-line first, then sends the three requests in this fixed order,
        // each through SendAndReceive.
        var p = (DeviceSession)tool;
        p.SwitchChannel(ChannelKind.Kline);
        p.SendAndReceive(new Request((byte)62));
        p.SendAndReceive(new Request((byte)20));
        p.SendAndReceive(new Request((byte)130));
    }

    private void ClearRepeatedly()
    {
        // Sends three times and waits 500 ms after each send, including the last, so the clear
        // takes at least 1.5 s.
        for (int i = 0; i < 3; i++)
        {
            tool.EnsureValidRequest(new Request((byte)20, new byte[] { 255, 255, 255 }));
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Returns false only if the channel switch fails; the exchange result is ignored, so a
    /// completed switch reports true.
    /// </summary>
    private bool StopKlineCommunication()
    {
        var p = (DeviceSession)tool;
        if (!p.TrySwitchChannel(ChannelKind.Kline))
            return false;

        p.TryExchange(new Request((byte)130), out Response resp);
        return true;
    }

    private bool SendTesterPresent()
    {
        // One zero parameter byte. Every status except Fault1, including other faults, counts as
        // success.
        var req = new Request((byte)62, new byte[1]);
        var status = tool.TryExchange(req, out Response resp);
        return status != FaultCode.Fault1;
    }
}
