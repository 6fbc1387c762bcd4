/*
 * Parses a table of modules out of a segment through SegmentReader and keeps them as an array of
 * ModuleDescriptor. The constructor follows a zero-terminated list of 32-bit offsets, and each
 * offset points at a module record. ReadModule decodes that record's fixed header and then follows
 * a second zero-terminated offset list to its items. ReadItem then picks a MaskedItem subtype from
 * the kind byte at the start of each item.
 */
using System;
using System.Collections.Generic;

internal class EntryTable
{
    /// <summary>
    /// Filled once by the constructor in table order; the getter hands out this same array, not a
    /// copy.
    /// </summary>
    private readonly ModuleDescriptor[] entries;

    public ModuleDescriptor[] Entries
    {
        get { return entries; }
    }

    public EntryTable(SegmentReader reader, uint tableOffset)
    {
        List<ModuleDescriptor> list = new List<ModuleDescriptor>();
        uint offset = tableOffset;
        uint moduleOffset;
        // Each table slot is a 4-byte offset and a zero slot ends the list, so slots 0x100, 0x140,
        // 0 yield two modules and offset zero can never name a module.
        while ((moduleOffset = reader.ReadUInt32(offset)) != 0u)
        {
            list.Add(ReadModule(reader, moduleOffset));
            offset += 4u;
        }
        // A table whose first slot is zero gives an empty array, not null.
        entries = list.ToArray();
    }

    /// <summary>
    /// Reads a 16-byte header of name reference, title reference, item-table offset and number,
    /// then walks the item offsets with the same zero-terminator rule as the constructor.
    /// </summary>
    private ModuleDescriptor ReadModule(SegmentReader reader, uint offset)
    {
        string name = reader.ReadStringRef(offset, false);
        string title = reader.ReadStringRef(offset + 4u, true);
        uint itemTable = reader.ReadUInt32(offset + 8u);
        uint number = reader.ReadUInt32(offset + 12u);

        List<MaskedItem> items = new List<MaskedItem>();
        uint itemPointer = itemTable;
        uint itemOffset;
        while ((itemOffset = reader.ReadUInt32(itemPointer)) != 0u)
        {
            items.Add(ReadItem(reader, itemOffset));
            itemPointer += 4u;
        }
        return new ModuleDescriptor(name, title, items.ToArray(), number);
    }

    /// <summary>
    /// Every item keeps its kind byte at +0 and its id at +4; all kinds but Text then hold a tag
    /// byte at +8 and a string reference at +12, with any further fields at 4-byte steps from +16.
    /// </summary>
    private MaskedItem ReadItem(SegmentReader reader, uint offset)
    {
        RecordKind kind = (RecordKind)reader.ReadByte(offset);
        uint id = reader.ReadUInt32(offset + 4u);

        switch (kind)
        {
            case RecordKind.Tagged:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                return new TextItem(id, tag, text);
            }
            case RecordKind.Measure:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                float factor = reader.ReadSingle(offset + 16u);
                float addend = reader.ReadSingle(offset + 20u);
                string unit = reader.ReadStringRef(offset + 24u, false);
                string format = reader.ReadStringRef(offset + 28u, false);
                return new ScaledRangeItem(id, tag, text, factor, addend, unit, format);
            }
            case RecordKind.Header:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                int first = reader.ReadInt32(offset + 16u);
                int second = reader.ReadInt32(offset + 20u);
                int third = reader.ReadInt32(offset + 24u);
                return new IntRangeItem(id, tag, text, first, second, third);
            }
            case RecordKind.Pair:
            {
                int tag = reader.ReadByte(offset + 8u);
                string first = reader.ReadStringRef(offset + 12u, false);
                string second = reader.ReadStringRef(offset + 16u, false);
                return new DualTextItem(id, tag, first, second);
            }
            case RecordKind.Scalar:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                return new LabelItem(id, tag, text);
            }
            case RecordKind.Text:
            {
                // Text has no tag, so its string reference moves up to +8.
                string text = reader.ReadStringRef(offset + 8u, false);
                return new NamedMaskedItem(id, text);
            }
            case RecordKind.Block:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                string format = reader.ReadStringRef(offset + 16u, false);
                // Read as one byte, so size is limited to 0–255.
                int size = reader.ReadByte(offset + 20u);
                return new FormattedNumberItem(id, tag, text, format, size);
            }
            case RecordKind.List:
            {
                int tag = reader.ReadByte(offset + 8u);
                string text = reader.ReadStringRef(offset + 12u, false);
                string description = reader.ReadStringRef(offset + 16u, false);
                return new NumberedDescribedItem(id, tag, text, description);
            }
            // A kind outside 0–7 throws out of the constructor, so no partial table is kept.
            default:
                throw new Exception(ResourceText.GetString(37635));
        }
    }

    /// <summary>
    /// These values are the kind bytes stored in the data; renumbering them would misread every
    /// record.
    /// </summary>
    private enum RecordKind : int
    {
        Tagged = 0,
        Measure = 1,
        Header = 2,
        Pair = 3,
        Scalar = 4,
        Text = 5,
        Block = 6,
        List = 7,
    }
}
