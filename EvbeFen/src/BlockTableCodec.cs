/*
 * Builds a device-side read table when attached and decodes its responses. ReadHeader fetches the
 * table limits, and AllocateGroups packs each parameter's table slot into groups no longer than
 * the group limit. WriteTable sends one slot bitmask per group and records each parameter's group
 * and byte offset. ParseResponses later reads values at those offsets. AttachToConnection must run
 * before BuildRequests or ParseResponses, since the request array and both lookup arrays are only
 * filled there.
 */
using EvbeFen;
using System;
using System.Collections.Generic;

internal abstract class BlockTableCodec : LogReaderBase
{
    private class TableGroup
    {
        public int TotalLength;
        public List<EntryPlacement> Entries = new List<EntryPlacement>();
    }

    private struct EntryPlacement
    {
        public int Index;
        public int Offset;
        public int Size;
    }

    /// <summary>
    /// Taken from the header reply and checked to be 1 to 16, so a group index always fits the byte
    /// casts below.
    /// </summary>
    private int _maxGroups;

    private int _maxGroupLength;

    private int _maxTableIndex;

    /// <summary>
    /// One prebuilt read request per group, in group order; BuildRequests hands out this same array
    /// every time.
    /// </summary>
    private Request[] _requests;
    /// <summary>
    /// Group per parameter index; -1 means the parameter was skipped and is never decoded.
    /// </summary>
    private int[] _groupForParam;
    private int[] _offsetForParam;

    protected abstract byte HeaderTag { get; }

    protected abstract int PrefixLength { get; }

    protected abstract int BaseOffset { get; }

    protected virtual byte GroupTag
    {
        get { return 0x10; }
    }

    protected virtual byte ItemTag
    {
        get { return 0x20; }
    }

    public BlockTableCodec(Message message) : base(message)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();

        // Read the table limits first, the group layout depends on them
        ReadHeader();

        AllocateGroups();
    }

    private void ReadHeader()
    {
        var request = new Request(0x22, new byte[] { HeaderTag, 0 });
        var response = Connection.Stream.Exchange(request);
        // The reply must be the prefix plus six bytes; the limits sit in the last five of those
        // bytes.
        var expectedLength = PrefixLength + 6;
        if (response.Data.Length != expectedLength)
            throw new InvalidResponseLengthException();

        if (PrefixLength > 0 && response.Data[0] != HeaderTag)
            throw new InvalidHeaderException();

        var start = PrefixLength;
        _maxGroups = response.Data[start + 1];
        _maxGroupLength = EndianBitConverter.ToUInt16(response.Data, Endian.Big, start + 2);
        _maxTableIndex = EndianBitConverter.ToUInt16(response.Data, Endian.Big, start + 4);

        // Rejects limits the packing cannot work with: no groups or more than 16, groups under 4
        // bytes, or an empty table.
        if (_maxGroups == 0 || _maxGroups > 16 || _maxGroupLength < 4 || _maxTableIndex == 0)
            throw new Exception(StringTable.GetString(64052));
    }

    private void AllocateGroups()
    {
        _groupForParam = new int[LogParams.Count];
        _offsetForParam = new int[LogParams.Count];
        for (var i = 0; i < LogParams.Count; i++)
            _groupForParam[i] = -1;

        var groups = new List<TableGroup>();
        var seen = new Dictionary<int, int>();
        var duplicates = new Dictionary<int, int>();
        for (var index = 0; index < LogParams.Count; index++)
        {
            var param = LogParams[index];
            var size = param.DataSize;
            // The slot is bits 16 to 27 of the read address; for example, 0x00050000 gives slot 5.
            var tableIndex = ((int)param.ReadAddress & 0x0FFF0000) >> 16;
            if (tableIndex > _maxTableIndex)
                continue;

            if (seen.TryGetValue(tableIndex, out var firstIndex))
            {
                // A slot is placed only once; later parameters naming the same slot are resolved
                // after WriteTable has assigned offsets.
                duplicates.Add(index, firstIndex);
            }
            else
            {
                AddEntry(index, tableIndex, size, groups);
                seen.Add(tableIndex, index);
            }
        }

        WriteTable(groups);

        // Parameters sharing a table slot read the same bytes
        foreach (var duplicate in duplicates)
        {
            _groupForParam[duplicate.Key] = _groupForParam[duplicate.Value];
            _offsetForParam[duplicate.Key] = _offsetForParam[duplicate.Value];
        }

        _requests = BuildReadRequests(groups.Count);
    }

    private void AddEntry(int index, int tableIndex, int size, List<TableGroup> groups)
    {
        // First fit: the entry goes into the earliest group with room, and a new group is opened
        // only when none fits.
        for (byte groupIndex = 0; groupIndex < groups.Count; groupIndex++)
        {
            var group = groups[groupIndex];
            if (group.TotalLength + size > _maxGroupLength)
                continue;

            AddToGroup(index, tableIndex, size, groupIndex, groups);
            return;
        }

        var created = CreateGroup(groups);
        AddToGroup(index, tableIndex, size, created, groups);
    }

    private byte CreateGroup(List<TableGroup> groups)
    {
        // Throws once the device's group limit is reached rather than exceed it.
        if (groups.Count == _maxGroups)
            throw new Exception(StringTable.GetString(64152));

        var groupIndex = (byte)groups.Count;
        var group = new TableGroup();
        groups.Add(group);
        return groupIndex;
    }

    private void AddToGroup(int index, int tableIndex, int size, byte groupIndex, List<TableGroup> groups)
    {
        var group = groups[groupIndex];
        // Reached on a new group only when a single entry is larger than the whole group limit.
        if (group.TotalLength + size > _maxGroupLength)
            throw new Exception(StringTable.GetString(64204));

        group.Entries.Add(new EntryPlacement()
        {
            Index = index,
            Offset = tableIndex,
            Size = size,
        });
        group.TotalLength += size;
    }

    private void WriteTable(List<TableGroup> groups)
    {
        // One bit per slot from 0 to the maximum; a maximum of 20 gives 3 bytes, covering 24 bits.
        var maskLength = 1 + _maxTableIndex / 8;
        for (byte groupIndex = 0; groupIndex < groups.Count; groupIndex++)
        {
            var group = groups[groupIndex];
            // Sorting by slot makes the offsets below follow the order in which the bitmask lists
            // the slots.
            group.Entries.Sort((x, y) => x.Offset.CompareTo(y.Offset));

            var payload = new byte[2 + maskLength];
            payload[0] = HeaderTag;
            payload[1] = (byte)(GroupTag + groupIndex);
            foreach (var entry in group.Entries)
            {
                var byteIndex = entry.Offset / 8;
                var bit = entry.Offset % 8;
                // Bits run from the most significant bit down; slot 20 sets byte 2, bit 0x80 >> 4,
                // which is 0x08.
                payload[2 + byteIndex] |= (byte)(0x80 >> bit);
            }

            // Values are packed back to back from BaseOffset; with sizes 2 and 4 and base 2, the
            // offsets are 2 and 4.
            var offset = BaseOffset;
            foreach (var entry in group.Entries)
            {
                _groupForParam[entry.Index] = groupIndex;
                _offsetForParam[entry.Index] = offset;
                offset += entry.Size;
            }

            Connection.Stream.Exchange(new Request(0x22, payload));
        }
    }

    private Request[] BuildReadRequests(int count)
    {
        var requests = new Request[count];
        for (byte groupIndex = 0; groupIndex < count; groupIndex++)
        {
            var payload = new byte[2];
            payload[0] = HeaderTag;
            payload[1] = (byte)(ItemTag + groupIndex);
            requests[groupIndex] = new Request(0x22, payload);
        }

        return requests;
    }

    public override Request[] BuildRequests()
    {
        return _requests;
    }

    public override void ParseResponses(Response[] responses, int start, int count)
    {
        for (var groupIndex = 0; groupIndex < count; groupIndex++)
        {
            // Assumes responses arrive in the same group order as the read requests.
            var response = responses[start + groupIndex];
            for (var index = 0; index < LogParams.Count; index++)
            {
                // Skipped parameters hold -1 and never match a group index.
                if (groupIndex != _groupForParam[index])
                    continue;

                DecodeValues(index, response.Data, _offsetForParam[index], Endian.Big);
            }
        }
    }
}
