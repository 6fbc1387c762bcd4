using System;
using System.Collections.Generic;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
    static SecureChannel()
    {
        ByteLabels =
            new Dictionary<byte, string>
            {
                { 0x00, "N0" },
                { 0x01, "N1" },
                { 0x02, "N8" },
                { 0x03, "N32" },
                { 0x04, "N33" },
                { 0x05, "N124" },
                { 0x06, "N157" },
            };

        // Keys match ByteLabels. Bytes 0x00 to 0x02 map to no name, so a lookup there yields null
        // rather than a key into FlagByName.
        CodeLookup =
            new Dictionary<byte, string?>
            {
                { 0x00, null },
                { 0x01, null },
                { 0x02, null },
                { 0x03, nameof(xaqkrslwrtxv) },
                { 0x04, nameof(xaqkrslwrtxv) },
                { 0x05, nameof(xaqkrslwrtxw) },
                { 0x06, nameof(xaqkrslwrtxw) },
            };

        FlagByName =
            new Dictionary<string, bool> {
                { nameof(xaqkrslwrtxv), false },
                { nameof(xaqkrslwrtxw), true },
            };
    }

    private byte[] Serialize(ByteArrayCollection list)
    {
        List<byte> resp = new List<byte>();
        foreach (var b in list.Items)
        {
            if (b is TransferOptions msg)
            {
                // Entries with a leading 0 byte are structured records and entries with a leading
                // 1 are raw blocks. A TransferOptions record is always 13 bytes.
                resp.Add(0);
                resp.Add(0);
                // Bit 0 carries IsEnabled and bit 1 carries IsAuthenticated, so a value of 3 means
                // both are set.
                var flags = (byte)((msg.IsEnabled ? 1 : 0) | (msg.IsAuthenticated ? 2 : 0));
                resp.Add(flags);
                // Timeout and MaxSize are written big-endian, most significant byte first, so a
                // Timeout of 0x00010203 emits 00 01 02 03.
                resp.Add((byte)(msg.Timeout >> 24));
                resp.Add((byte)(msg.Timeout >> 16));
                resp.Add((byte)(msg.Timeout >> 8));
                resp.Add((byte)msg.Timeout);
                resp.Add(msg.Priority);
                resp.Add((byte)(msg.MaxSize >> 24));
                resp.Add((byte)(msg.MaxSize >> 16));
                resp.Add((byte)(msg.MaxSize >> 8));
                resp.Add((byte)msg.MaxSize);
                resp.Add(msg.Retries);
            }
            else if (b is AccessOptions msg_mac)
            {
                // An AccessOptions record is always 6 bytes and begins with the same two zero bytes
                // as TransferOptions.
                resp.Add(0);
                resp.Add(0);
                resp.Add(msg_mac.IsFinal ? (byte)1 : (byte)0);
                resp.Add((byte)msg_mac.Kind);
                resp.Add(msg_mac.Flags);
                resp.Add(msg_mac.Version);
            }
            else if (b is byte[] msg_generic)
            {
                resp.Add(1);
                // Length is cast to a byte, so blocks longer than 255 bytes get a wrapped prefix
                // while AddRange still writes every byte; for example a 300-byte block is prefixed
                // with 44.
                resp.Add((byte)msg_generic.Length);
                resp.AddRange(msg_generic);
            }
            else
            {
                // Any other item type aborts the whole stream instead of being skipped.
                throw new Exception("Invalid OP type");
            }
        }
        return resp.ToArray();
    }

    private static bool HasMarker(string value)
    {
        return value.Contains("$");
    }

    private static bool HasIndexedMarker(string value)
    {
        return value.IndexOf("|", StringComparison.InvariantCultureIgnoreCase) != -1;
    }

    private static bool HasTrailer(string value)
    {
        return value.Contains("*");
    }

    private static string GetKindLabel(ConnectionState state)
    {
        switch (state)
        {
            case ConnectionState.Disconnected:
                return "N197";
            case ConnectionState.Connecting:
                return "N145";
            case ConnectionState.Faulted:
                return "N157";
            case ConnectionState.Connected:
                return "N255";
            default:
                return "N1";
        }
    }
}
