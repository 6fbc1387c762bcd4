using System.Collections.Generic;
using System.Text;
using EvbeFen;

abstract class EncodedFrameHandler : MessageProcessor
{
    private const byte DefinedLidFirst = 0xE0;
    private const byte DefinedLidLast = 0xEF;
    private const int MaxRecords = 10;

    protected abstract uint Signature { get; }

    private Dictionary<byte, byte[]> lidValues = new Dictionary<byte, byte[]>();
    private HashSet<byte> lidsBeingRead = new HashSet<byte>();

    public override void ProcessMessage(byte[] readBuffer)
    {
        var msgType = readBuffer[0];
        switch (msgType)
        {
            case 0x01:
                OnRequestCurrentData(readBuffer);
                break;
            case 0x14:
                OnClearDiagnostics(readBuffer, 0xFF00);
                break;
            case 0x17:
                OnReadDtcStatus(readBuffer);
                break;
            case 0x21:
                OnGetMfgId(readBuffer);
                break;
            case 0x22:
                OnUploadBlock(readBuffer);
                break;
            case 0x2C:
                OnSetLID(readBuffer);
                break;
            case 0x3E:
                OnTesterPresent(readBuffer);
                break;
            default:
                base.ProcessMessage(readBuffer);
                break;
        }
    }

    private void OnGetMfgId(byte[] bytes)
    {
        if (RecentStatus == 0x85) {
            if (bytes[1] != 0xF1)
                throw new SettingsDataException(bytes);
            SendResponse(bytes, new byte[] {
                0xF1, 0x01, 0x02, 0x03, 0x04, 0x05, 0x44, 0x41, 0x42, 0x43, 0x44, 0x4E, 0x4F,
                0x44, 0x45, 0x78, 0x00, 0x00, 0x01, 0x01, 0x10, 0x11, 0x5C, 0xFF, 0xFF });
            return;
        }
        if (RecentStatus != 0xC0) {
            UnrecognisedRequest(bytes, 0x7F);
            return;
        }
        MarkReady();

        byte command = bytes[1];
        switch (command) {
            case 0x10:
                byte[] vin = new byte[12];
                vin[0] = command;
                Encoding.ASCII.GetBytes(SecondaryText, 0, SecondaryText.Length, vin, 1);
                SendResponse(bytes, vin);
                break;
            case 0x3e:
                byte[] keepalive = new byte[5];
                keepalive[0] = command;
                EndianConverter.WriteUInt32Alt(DeviceId, Endian.Big, keepalive, 1);
                SendResponse(bytes, keepalive);
                break;
            case 0x3f:
                byte[] chassisId = new byte[17];
                chassisId[0] = command;
                Encoding.ASCII.GetBytes(ProtocolName, 0, ProtocolName.Length, chassisId, 1);
                SendResponse(bytes, chassisId);
                break;
            case 0x41:
                byte[] bootId = new byte[17];
                bootId[0] = command;
                EndianConverter.WriteUInt32Alt(0x20u, Endian.Big, bootId, 1);
                EndianConverter.WriteUInt32Alt(Signature, Endian.Big, bootId, 5);
                EndianConverter.WriteUInt32Alt(0x03u, Endian.Big, bootId, 9);
                EndianConverter.WriteUInt32Alt(PageSize, Endian.Big, bootId, 13);
                SendResponse(bytes, bootId);
                break;
            case 0x70:
                OnEnableSecureComms(bytes);
                break;
            default:
                System.Threading.Thread.Sleep(5);
                KeepAlive();
                byte[] block = ReadLidBlock(command);
                if (block == null) {
                    UnrecognisedRequest(bytes, 0x12);
                    break;
                }
                byte[] response = new byte[1 + block.Length];
                response[0] = command;
                block.CopyTo(response, 1);
                SendResponse(bytes, response);
                break;
        }
    }

    private void OnUploadBlock(byte[] bytes)
    {
        if (RecentStatus != 0xC0) {
            UnrecognisedRequest(bytes, 0x7F);
            return;
        }
        MarkReady();
        var id = EndianConverter.ReadUInt16(bytes, Endian.Big, 1);
        System.Threading.Thread.Sleep(5);
        KeepAlive();
        var buffer = GetAlternateBytes(id);
        if (buffer == null) {
            UnrecognisedRequest(bytes, 0x12);
            return;
        }
        if (IsValidMemoryPointer(id)) {
            var response = new byte[1 + buffer.Length];
            response[0] = (byte) (id >> 16);
            buffer.CopyTo(response, 1);
            SendResponse(bytes, response);
            return;
        }
        var response1 = new byte[2 + buffer.Length];
        EndianConverter.WriteUInt16(id, Endian.Big, response1, 0);
        buffer.CopyTo(response1, 2);
        SendResponse(bytes, response1);
    }

    private void OnSetLID(byte[] bytes)
    {
        bool verified = bytes.Length > 1 && IsDefinedLid(bytes[1]) && VerifyConfig(bytes);
        if (!verified) {
            UnrecognisedRequest(bytes, 0x12);
            return;
        }
        var lid = bytes[1];
        lidValues[lid] = ArrayExtensions.SkipFirst(bytes, 2);
        SendResponse(bytes, new byte[] { lid });
    }

    private void OnEnableSecureComms(byte[] bytes)
    {
        byte[] response;
        byte error = EnableSecureComms(ArrayExtensions.SkipFirst(bytes, 2), out response);
        if (error != 0) {
            UnrecognisedRequest(bytes, error);
            return;
        }
        var result = new byte[1 + response.Length];
        result[0] = bytes[1];
        response.CopyTo(result, 1);
        SendResponse(bytes, result);
    }

    private byte[] ReadLidBlock(byte lid)
    {
        if (IsDefinedLid(lid)) {
            if (!lidsBeingRead.Add(lid))
                return null;
            try {
                return ReadDefinedBlock(lid);
            } finally {
                lidsBeingRead.Remove(lid);
            }
        }
        return ReadBundledBlock(lid);
    }

    private byte[] ReadDefinedBlock(byte lid)
    {
        byte[] definition;
        if (!lidValues.TryGetValue(lid, out definition))
            return null;
        var result = new List<byte>();
        var offset = 0;
        while (offset < definition.Length) {
            byte tag = definition[offset++];
            switch (tag) {
                case 1: {
                    offset++;
                    byte length = definition[offset++];
                    byte sourceLid = definition[offset++];
                    byte start = definition[offset++];
                    var block = ReadLidBlock(sourceLid);
                    if (block == null)
                        return null;
                    start--;
                    if (IsDefinedLid(sourceLid))
                        result.AddRange(block);
                    else
                        result.AddRange(ArrayExtensions.Slice(block, start, length));
                    break;
                }
                case 2: {
                    offset++;
                    byte length = definition[offset++];
                    var address = EndianConverter.ReadUInt16(definition, Endian.Big, offset);
                    offset += 2;
                    byte start = definition[offset++];
                    var block = GetPrefixBytes(address);
                    if (block == null)
                        return null;
                    start--;
                    result.AddRange(ArrayExtensions.Slice(block, start, length));
                    break;
                }
                case 3: {
                    offset++;
                    byte length = definition[offset++];
                    var address = EndianConverter.ReadUInt32Alt(definition, Endian.Big, offset);
                    offset += 4;
                    var block = GetSuffixBytes(address);
                    if (block == null)
                        return null;
                    result.AddRange(ArrayExtensions.Slice(block, 0, length));
                    break;
                }
                default:
                    return null;
            }
        }
        return result.ToArray();
    }

    private byte[] ReadBundledBlock(byte lid)
    {
        return GetBundledBlock(ParameterNames.NameFor513, lid, 2);
    }

    protected virtual byte[] GetAlternateBytes(ushort id) {
        var offset = IsValidMemoryPointer(id) ? 2 : 3;
        var block = GetBundledBlock(ParameterNames.NameFor4625, id, offset);
        if (block == null)
            block = GetBundledBlock(ParameterNames.NameFor4609, id, offset);
        return block;
    }

    protected virtual byte[] GetPrefixBytes(ushort id) {
        return GetBundledBlock(ParameterNames.NameFor4610, id, 0);
    }

    protected virtual byte[] GetSuffixBytes(uint id) {
        return GetBundledBlock(ParameterNames.NameFor4611, id, 0);
    }

    private static bool VerifyConfig(byte[] bytes) {
        var records = 0;
        var offset = 2;
        while (offset < bytes.Length) {
            byte tag = bytes[offset++];
            switch (tag) {
                case 1:
                    records++;
                    if (records > MaxRecords)
                        return false;
                    if (offset + 4 > bytes.Length)
                        return false;
                    if (bytes[offset++] != records)
                        return false;
                    if (bytes[offset++] != 2)
                        return false;
                    offset += 2;
                    break;

                case 2:
                    records++;
                    if (records > MaxRecords)
                        return false;
                    if (offset + 5 > bytes.Length)
                        return false;
                    if (bytes[offset++] != records)
                        return false;
                    if (bytes[offset++] > 4)
                        return false;
                    offset += 3;
                    break;

                case 3:
                    records++;
                    if (records > MaxRecords)
                        return false;
                    if (offset + 6 > bytes.Length)
                        return false;
                    if (bytes[offset++] != records)
                        return false;
                    if (bytes[offset++] > 4)
                        return false;
                    offset += 4;
                    break;

                default:
                    return false;
            }
        }
        return true;
    }

    private bool IsDefinedLid(byte lid)
    {
        return lid >= DefinedLidFirst && lid <= DefinedLidLast;
    }

    private static bool IsValidMemoryPointer(ushort hdr)
    {
        return hdr >= 0x4301 && hdr <= 0x43FF;
    }
}
