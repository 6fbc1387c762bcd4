using System;

/// <summary>
/// Answers the diagnostic requests handled here and passes every other service byte, or any
/// unmatched sub-function, to the base handler.
/// </summary>
internal abstract class ProtocolHandlerBase : EncodedFrameHandler
{
    private const int TimestampTimeoutMilliseconds = 5000;

    private int transferMode = 0;

    private int endCheckMode = 0;

    protected override uint BaseAddressCode => 0x7151u;
    protected override string KeyLabel => ResourceText.GetString(11032);
    protected override string ModeLabel => ResourceText.GetString(11029);
    protected override uint PrimaryCode => 0xF34F8;
    protected override uint SecondaryCode => 0xFA998;
    protected override bool SupportsSecureAccess => true;
    protected override string StatusLabel => ResourceText.GetString(10489);
    protected override uint Signature => 0x3F;

    public override void ProcessMessage(byte[] message)
    {
        switch (message[0])
        {
            case 0x01: SendInitialResponse(message); break;
            case 0x10: HandleSessionControl(message); break;
            case 0x23: HandleReadMemory(message); break;
            case 0x30: HandleModeControl(message); break;
            case 0x31: HandleTimedRoutine(message); break;
            case 0x32: HandleReadyRequest(message); break;

            default: base.ProcessMessage(message); break;
        }
    }

    protected void SendInitialResponse(byte[] request)
    {
        // Each supported-data reply echoes the requested block number as its first byte; blocks
        // 0x80 and above get negative code 0x12.
        switch (request[1])
        {
            case 0x00: SendPositiveResponse(request, new byte[] { 0x00, 0xBF, 0x9E, 0xE8, 0x93 }); break;
            case 0x20: SendPositiveResponse(request, new byte[] { 0x20, 0x91, 0x07, 0xE0, 0x19 }); break;
            case 0x40: SendPositiveResponse(request, new byte[] { 0x40, 0xFE, 0xDC, 0x80, 0x01 }); break;
            case 0x60: SendPositiveResponse(request, new byte[] { 0x60, 0x04, 0x00, 0x00, 0x00 }); break;
            case 0x80:
            case 0xA0:
            case 0xC0:
            case 0xE0: SendNegativeResponse(request, 0x12); break;
            default: RejectRequest(request); break;
        }
    }

    private void HandleSessionControl(byte[] request)
    {
        switch (request[1])
        {
            // Only sub-function 0xFB is accepted here; the requested value is echoed back as the
            // reply.
            case 0xFB: SendPositiveResponse(request, new byte[] { request[1] }); break;
            default: base.ProcessMessage(request); break;
        }
    }

    private void HandleReadMemory(byte[] request)
    {
        // Request layout: service byte, four-byte big-endian start address, a zero byte, then a
        // one-byte length, so at most 255 bytes per read.
        if (request.Length != 7)
        {
            throw new SettingsDataException(request);
        }

        uint transferStart = EndianConverter.ReadUInt32Alt(request,
            EvbeFen.Endian.Big, 1);

        if (request[5] != 0)
        {
            throw new SettingsDataException(request);
        }

        byte transferLength = request[6];

        // The first test rejects a start past the image before the sum is checked; the sum is
        // unsigned and can wrap for a start near the top of the range. Example: a 0x100000 image,
        // start 0xFFFF0 and length 0x20 ends at 0x100010 and is rejected.
        if (transferStart >= MemoryImage.Length || transferStart + transferLength > MemoryImage.Length)
        {
            throw new SettingsLoadException(ResourceText.GetString(10472));
        }

        byte[] response = ArrayExtensions.Slice(MemoryImage, (int)transferStart, transferLength);
        SendPositiveResponse(request, response);
    }

    protected override byte[] GetAlternateBytes(ushort identifier)
    {
        switch (identifier)
        {
            case 0x130E: return GetModeBitmap();
            default: return base.GetAlternateBytes(identifier);
        }
    }

    /// <summary>
    /// Reply for identifier 0x130E: transfer modes 1, 2 and 3 map to bits 0x4, 0x2 and 0x1, and
    /// end-check adds 0x8. Mode 4 is accepted but sets no bit.
    /// </summary>
    private byte[] GetModeBitmap()
    {
        byte mask = 0x00;

        switch (transferMode)
        {
            case 1: mask |= 0x4; break;
            case 2: mask |= 0x2; break;
            case 3: mask |= 0x1; break;
        }

        if (endCheckMode != 0)
        {
            mask |= 0x8;
        }

        var availabilityBitmapData = new byte[] { mask, 0x00 };

        return availabilityBitmapData;
    }

    private void HandleModeControl(byte[] request)
    {
        // Mode changes are only answered while the recent status is 0xC0; otherwise negative code
        // 0x7F is sent and nothing changes.
        if (RecentStatus != 0xC0)
        {
            SendNegativeResponse(request, 0x7F);
            return;
        }

        switch (request[1])
        {
            case 0x28:
                {
                    if (request[2] != 0x20)
                    {
                        throw new SettingsDataException(request);
                    }

                    byte mode = request[3];

                    if (mode > 4)
                    {
                        throw new SettingsDataException(request);
                    }

                    transferMode = mode;

                    // A nonzero transfer mode and end-check mode never stay on together; turning
                    // one on clears the other.
                    if (mode != 0)
                    {
                        endCheckMode = 0;
                    }

                    var replyPayload = new byte[2] { 0x28, 0x01 };
                    SendPositiveResponse(request, replyPayload);
                    break;
                }
            case 0x2D:
                {
                    if (request[2] != 0x80)
                    {
                        throw new SettingsDataException(request);
                    }

                    byte flag = request[3];

                    if (flag > 1)
                    {
                        throw new SettingsDataException(request);
                    }

                    endCheckMode = flag;

                    // Same rule as above, seen from the end-check side.
                    if (flag != 0)
                    {
                        transferMode = 0;
                    }

                    var replyPayload = new byte[2] { 0x2D, 0x01 };
                    SendPositiveResponse(request, replyPayload);
                    break;
                }
            default:
                throw new SettingsDataException(request);
        }
    }

    private void HandleTimedRoutine(byte[] request)
    {
        // Under status 0x85 the base handler answers routine requests instead of this one.
        if (RecentStatus == 0x85)
        {
            base.ProcessMessage(request);
            return;
        }

        if (RecentStatus != 0xC0)
        {
            SendNegativeResponse(request, 0x7F);
            return;
        }

        // Called before the routine number is checked, so even routines left to the base handler
        // mark the unit ready.
        MarkReady();

        byte routine = request[1];
        byte action = request[2];

        switch (routine)
        {
            case 0x03:
            case 0x06:
                {
                    // Action 0x00 starts the timer; action 0x01 reports 0x02 once more than 5000
                    // ms have passed and 0x01 before that.
                    if (action == 0x00)
                    {
                        lastTimestamp = DateTime.Now;
                        SendPositiveResponse(request, new byte[] { routine, 0x01 });
                    }
                    else if (action == 0x01)
                    {
                        // With no start recorded, the time is measured from DateTime.MinValue, so
                        // the result is 0x02.
                        byte result = (DateTime.Now - lastTimestamp).TotalMilliseconds > (double)TimestampTimeoutMilliseconds
                            ? (byte)0x02
                            : (byte)0x01;
                        SendPositiveResponse(request, new byte[] { routine, result });
                    }
                    else
                    {
                        throw new SettingsDataException(request);
                    }
                    break;
                }
            default:
                base.ProcessMessage(request);
                break;
        }
    }

    private void HandleReadyRequest(byte[] request)
    {
        if (RecentStatus != 0xC0)
        {
            SendNegativeResponse(request, 0x7F);
            return;
        }

        MarkReady();
        SendPositiveResponse(request, new byte[0]);
    }

    /// <summary>
    /// Shared by routines 0x03 and 0x06, so starting one restarts the other's timer.
    /// </summary>
    private DateTime lastTimestamp = DateTime.MinValue;
}
