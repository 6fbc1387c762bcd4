/*
 * Builds a read-only map from ParameterId to uint out of a byte array of 8-byte records, each a
 * big-endian key followed by a big-endian value.
 */
using System;
using System.Collections.Generic;

partial class LookupTable
{
    private System.Collections.Generic.IReadOnlyDictionary<ParameterId, uint> _entries;

    public System.Collections.Generic.IReadOnlyDictionary<ParameterId, uint> Entries
    {
        get => _entries;
        private set => _entries = value;
    }

    public LookupTable(byte[] data)
    {
        var entrySize = 8; // Entry size is 8 bytes

        // A trailing partial record is rejected rather than cut off.
        if (data.Length % entrySize != 0)
            throw new Exception(ResourceText.GetString(37808));

        var count = data.Length / entrySize;
        var entries = new System.Collections.Generic.Dictionary<ParameterId, uint>();

        for (var index = 0; index < count; index++)
        {
            var key = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Big, entrySize * index);
            var value = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Big, entrySize * index + 4);

            // Zero keys are skipped, and a repeated nonzero key makes Dictionary.Add throw. For
            // example, 16 bytes give two records, with keys at offsets 0 and 8 and values at 4 and
            // 12.
            if (key != 0)
                entries.Add((ParameterId)key, value);
        }

        Entries = entries;
    }
}
