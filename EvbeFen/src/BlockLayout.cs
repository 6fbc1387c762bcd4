/*
 * Maps log parameters onto block reads. It first asks the session which block addresses it
 * supports and how long each block is. It then packs the needed blocks into request groups of at
 * most 24 bytes and records, for each parameter, which reply holds its value and at what byte
 * offset. Unsubscribe must load the block sizes before BuildRequests runs, and ParseResponse
 * relies on the indices that BuildRequests stored.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

internal class BlockLayout : LogSource {
    /// <summary>
    /// Byte budget for one request group, where each block costs its size plus one byte.
    /// </summary>
    private const int MaxGroupSize = 24;
    private Dictionary<byte, int> blockSizes;
    private int[] groupIndices;
    private int[] valueOffsets;
    public override string[] LookupNames { get { return lookupNames; } }
    private readonly string[] lookupNames = new string[]{
        ParameterNames.NameFor33280
    };
    public BlockLayout(Session session) : base(session) { }
    public override void Unsubscribe() {
        base.Unsubscribe();
        LoadBlockSizes();
    }
    public override Request[] BuildRequests() {
        // Each parameter gets a reply index and a byte offset. An index of -1 marks a parameter
        // whose address has no known size, and ParseResponse never decodes it.
        groupIndices = new int[Params.Count];
        valueOffsets = new int[Params.Count];
        for(int index = 0; index < Params.Count; index++) {
            groupIndices[index] = -1;
        }
        Dictionary<byte, Slot> slots = new Dictionary<byte, Slot>();
        List<Group> groups = new List<Group>();
        for(int index = 0; index < Params.Count; index++) {
            LogParam param = Params[index];
            byte address = (byte)(param.ReadAddress & 0xFF);
            // Bits 16 to 23 hold a byte position within the block, counted from 2, so 0x030000
            // gives offset 1.
            int offset = (int)((param.ReadAddress & 0xFF0000) >> 16) - 2;
            Slot existing = default;
            if(slots.TryGetValue(address, out existing)) {
                groupIndices[index] = existing.Index;
                // A block already placed is shared by later parameters. For a block at position 5
                // and offset 1, the value offset is 5 + 1 + 1 = 7, which skips the block's leading
                // byte.
                valueOffsets[index] = existing.Position + 1 + offset;
            } else if(blockSizes.TryGetValue(address, out int size)) {
                int groupIndex = FindGroup(size, groups);
                Slot slot = default;
                if(groupIndex != -1) {
                    slot.Index = groupIndex;
                    slot.Position = groups[groupIndex].Size;
                    groups[groupIndex].Addresses.Add(address);
                    groups[groupIndex].Size += 1 + size;
                } else {
                    slot.Index = groups.Count;
                    slot.Position = 0;
                    Group group = new Group();
                    group.Addresses.Add(address);
                    group.Size = 1 + size;
                    groups.Add(group);
                }
                groupIndices[index] = slot.Index;
                valueOffsets[index] = slot.Position + 1 + offset;
                slots.Add(address, slot);
            }
        }
        return groups.Select(group => new Request(1, group.Addresses.ToArray())).ToArray();
    }
    /// <summary>
    /// First fit: returns the first group that can still take the block plus its leading byte
    /// within MaxGroupSize, or -1. A group of size 12 takes a block of 11 (12 + 1 + 11 = 24) but
    /// not a block of 12.
    /// </summary>
    private static int FindGroup(int size, List<Group> groups) {
        for(int index = 0; index < groups.Count; index++) {
            if(groups[index].Size + 1 + size <= MaxGroupSize) {
                return index;
            }
        }
        return -1;
    }
    /// <summary>
    /// The reply at start + i answers group i, in the order BuildRequests built the requests.
    /// </summary>
    public override void ParseResponse(Reply[] replies, int start, int count) {
        for(int replyIndex = 0; replyIndex < count; replyIndex++) {
            Reply reply = replies[start + replyIndex];
            for(int index = 0; index < Params.Count; index++) {
                if(replyIndex == groupIndices[index]) {
                    DecodeValue(index, reply.Payload, valueOffsets[index], Endian.Big);
                }
            }
        }
    }
    private void LoadBlockSizes() {
        IEnumerable<byte> supported = GetSupportedAddresses(Session.Buffer);
        blockSizes = new Dictionary<byte, int>();
        foreach(LogParam param in Params) {
            byte address = (byte)(param.ReadAddress & 0xFF);
            if(supported.Contains(address) && !blockSizes.ContainsKey(address)) {
                // The block's size is the length of one read of that block.
                int size = Session.Buffer.ExecuteData(1, address).Length;
                blockSizes.Add(address, size);
            }
        }
    }
    private static IEnumerable<byte> GetSupportedAddresses(ProtocolSession protocol) {
        List<byte> supported = new List<byte>();
        supported.Add(0);
        // Each probe block returns a 32-bit big-endian mask for the 32 addresses after it. The
        // scan stops at the first probe block not already reported as supported. The top bit maps
        // to block + 1, so block 32 with bit 31 set marks address 33.
        for(byte block = 0; block <= 192; block += 32) {
            if(!supported.Contains(block)) {
                break;
            }
            uint mask = EndianConverter.ReadUInt32Alt(protocol.ExecuteData(1, block), Endian.Big, 0);
            for(int bit = 0; bit < 32; bit++) {
                byte address = (byte)(block + 1 + bit);
                if(EndianConverter.TestBit(mask, 31 - bit)) {
                    supported.Add(address);
                }
            }
        }
        return supported;
    }
    /// <summary>
    /// Size counts the bytes already taken, including one extra byte for each address.
    /// </summary>
    private class Group {
        public int Size = 0;
        public List<byte> Addresses = new List<byte>();
    }
    private struct Slot {
        public int Index;
        public int Position;
    }
}
