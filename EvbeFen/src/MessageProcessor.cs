using System;
using EvbeFen;

#nullable enable
#pragma warning disable 8618

/// <summary>
/// This implements a very basic ECU emulator, responding to diagnostic
/// requests and sending back dummy responses where necessary.
/// </summary>
abstract class MessageProcessor : MessageHandlerBase {
    /// <summary>
    /// Holds the session byte most recently recorded by respondToRequestSED, and 0 means nothing
    /// has been recorded yet.
    /// </summary>
    byte lastRequestSID;
    uint counter;
    /// <summary>
    /// Reports the recorded byte only while less than five seconds have passed since it was
    /// recorded, and 0 otherwise; for example, after MarkReady a read three seconds later gives
    /// 0xC0, while a read five or more seconds later gives 0.
    /// </summary>
    protected byte RecentStatus {
        get { 
            DateTime now = DateTime.Now;
            return (lastRequestSID == 0 || (now.Subtract(lastRequestSEDTimestamp).TotalSeconds >= 5)) ? (byte) 0 : lastRequestSID;
        }
    }
    /// <summary>
    /// Passed as the second argument to BlockCipher2.Decrypt when download data is written; nothing
    /// in this class changes it.
    /// </summary>
    public uint Counter {
        get { return counter; }
        set { counter = value; }
    }
    /// <summary>
    /// All four bounds default to 0, so the clearing routines write nothing unless a subclass
    /// overrides them; each length is computed as end minus start, so the end address itself is
    /// never cleared.
    /// </summary>
    protected virtual uint RegionStart { get { return 0; } }
    protected virtual uint RegionEnd { get { return 0; } }
    protected virtual uint AltRegionStart { get { return 0; } }
    protected virtual uint AltRegionEnd { get { return 0; } }
    public virtual string PrimaryText { get { return ""; } }
    public virtual string SecondaryText { get { return ""; } }
    DateTime lastRequestSEDTimestamp = DateTime.MinValue;
    /// <summary>
    /// Records 0xC0 as though a session request of that type had been accepted, so RecentStatus
    /// returns 0xC0 for the next five seconds.
    /// </summary>
    public void MarkReady() {
        respondToRequestSED(0xC0);
    }
    /// <summary>
    /// Implements the simulated behaviour for the various commands that 
    /// might be sent to this ECU. All other commands are passed to the
    /// base class method instead.
    /// </summary>
    /// <param name="bsl">The raw bytes of the request.</param>
    public override void ProcessMessage(byte[] bsl) {
        // The first byte picks the handler, so an empty request throws IndexOutOfRangeException
        // before any dispatch happens.
        byte serviceId = bsl[0];
        switch (serviceId) {
            case 0x09:
                dropTextInBuffer(bsl, PrimaryText);
                break;
            case 0x10:
                processSessionControlRequest(bsl);
                break;
            case 0x27:
                processSecurityAccessRequest(bsl);
                break;
            case 0x31:
                processRoutineControlRequest(bsl);
                break;
            case 0x34: 
                processRequestDownloadRequest(bsl);
                break;
            default:
                // Fall back on the base class's implementation
                base.ProcessMessage(bsl);
                break;
        }
    }
    
    void processSessionControlRequest(byte[] bsl) {
        // Only 0x81, 0x85 and 0xC0 are recorded and echoed back; any other type is passed to the
        // base class unrecorded.
        byte sessionType = bsl[1];
        switch (sessionType) {
            case 0x81:
            case 0x85:
            case 0xC0:
                respondToRequestSED(sessionType);
                dropInBuffer(bsl, new byte[]{sessionType});
                break;
            default:
                base.ProcessMessage(bsl);
                break;
        }
    }
    
    /// <summary>
    /// Records the last accepted session request together with the time
    /// it was accepted.
    /// </summary>
    /// <param name="sid"></param>
    void respondToRequestSED(byte sid) {
        lastRequestSID = sid;
        lastRequestSEDTimestamp = DateTime.Now;
    }

    void processSecurityAccessRequest(byte[] bsl) {
        var subFunction = bsl[1];
        // Unknown sub-functions throw SettingsDataException carrying the raw request, rather than
        // falling back to the base class.
        switch (subFunction) {
            case 0x81:
                dropInBuffer(bsl, new byte[]{bsl[1], 0, 0, 0, 0});
                break;
            case 0x82:
                dropInBuffer(bsl, new byte[]{bsl[1]});
                break;
            default:
                throw new SettingsDataException(bsl);
        }
    }
    
    void processRoutineControlRequest(byte[] bsl) {
        byte subFunction = bsl[1];
        switch (subFunction) {
            case 0x81:
                // Routine 0x01 clears nothing, 0x81 fills the primary region with 0xFF, and 0x82
                // fills both regions before replying.
                byte routine = bsl[2];
                switch (routine) {
                    case 0x01:
                        dropInBuffer(bsl, new byte[]{0x81, 0x02});
                        break;
                    case 0x81:
                        clearOutBuffer(RegionStart, RegionEnd - RegionStart);
                        dropInBuffer(bsl, new byte[]{0x81, 0x01});
                        break;
                    case 0x82:
                        clearOutBuffer(RegionStart, RegionEnd - RegionStart);
                        clearOutBuffer(AltRegionStart, AltRegionEnd - AltRegionStart);
                        dropInBuffer(bsl, new byte[]{0x81, 0x01});
                        break;
                    default:
                        throw new SettingsDataException(bsl);
                }
                break;
            case 0x82:
                // State 0x00 replies with 0x82 0x01, and state 0x01 replies with 0x82 0x02.
                byte state = bsl[2];
                switch (state) {
                    case 0x00:
                        dropInBuffer(bsl, new byte[]{0x82, 0x01});
                        break;
                    case 0x01:
                        dropInBuffer(bsl, new byte[]{0x82, 0x02});
                        break;
                    default:
                        throw new SettingsDataException(bsl);
                }
                break;
            default:
                base.ProcessMessage(bsl);
                break;
        }
    }
    
    void clearOutBuffer(uint start, uint length) {
        // The index is computed as start plus a long counter; for example, start 0x1000 with
        // length 4 fills addresses 0x1000 through 0x1003, and a length of zero writes nothing.
        for (long i = 0; i < length; i++) {
            MemoryImage[start + i] = 0xFF;
        }
    }
    
    void processRequestDownloadRequest(byte[] bsl) {
        // A request needs at least 8 bytes, and its extra bytes must be a multiple of four; for
        // example, a length of 12 passes while a length of 10 is rejected.
        int dataLength = bsl.Length - 8;
        if (dataLength < 0 || dataLength % 4 != 0) {
            throw new SettingsDataException(ResourceText.GetString(11080));
        }
        uint startAddress = EndianConverter.ReadUInt32(bsl, Endian.Big, 2);
        // The byte count is the single byte at index 5.
        int byteCount = bsl[5];
        // The sum is taken as a long so it cannot wrap; for example, with an image length of
        // 0x100, a start of 0xF0 and a count of 0x20 give 0x110, which is rejected.
        if (startAddress >= MemoryImage.Length || (long) startAddress + byteCount > MemoryImage.Length) {
            throw new SettingsDataException(ResourceText.GetString(11057));
        }
        // Takes byteCount bytes from index 6, decrypts them with Counter and copies the result
        // into the image at startAddress.
        BlockCipher2.Decrypt(ArrayExtensions.Slice<byte>(bsl, 6, byteCount), Counter).CopyTo(MemoryImage, (long) startAddress);
        // The 0x02 acknowledgement is sent only after the copy has completed.
        dropInBuffer(bsl, new byte[]{0x02});
    }
}
