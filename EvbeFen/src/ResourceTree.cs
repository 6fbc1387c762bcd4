/*
 * Builds an array of feature descriptors from a big-endian binary image by following pointer
 * tables that end with a zero entry. The constructor walks the top-level table and calls ReadNode
 * for each entry. ReadNode walks that record's own item table and calls ReadItem for each entry.
 * ReadItem uses a leading kind byte to choose the field layout. All reads go through
 * BinaryDataReader, so any address outside its bounds throws and aborts the whole build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

class ResourceTree
{
    /// <summary>
    /// The values are implicit (0 to 7) and must match the kind byte stored at offset 0 of each
    /// item, so reordering members changes how the data is parsed.
    /// </summary>
    enum NodeKind : int
    {
        ByteText = 0,
        FloatRecord,
        IntTriple,
        TextPair,
        IntText,
        Text,
        TextRecord,
        IntTextPair
    };

    private readonly FeatureDescriptor[] nodes;
    public FeatureDescriptor[] Nodes { get { return nodes; } }

    /// <summary>
    /// The address points to consecutive 4-byte record addresses ended by a zero word. For example,
    /// a table holding 0x2000, 0x2040, 0 yields two nodes. A table with no terminator runs until
    /// ReadUInt32 throws.
    /// </summary>
    public ResourceTree(BinaryDataReader reader, uint address)
    {
        List<FeatureDescriptor> list = new List<FeatureDescriptor>();
        uint pointer = address;
        uint nodeAddress;

        while ((nodeAddress = reader.ReadUInt32(pointer)) != 0)
        {
            FeatureDescriptor node = this.ReadNode(reader, nodeAddress);
            list.Add(node);
            pointer += 4;
        }

        nodes = list.ToArray();
    }

    private FeatureDescriptor ReadNode(BinaryDataReader reader, uint address)
    {
        // Record layout: +0 points to the name and must not be zero, +4 points to the description
        // and may be zero (giving null), +8 is the item table address, and +12 is the flags word.
        string name = reader.ReadStringAt(address);
        string description = reader.ReadStringAt(address + 4, true);
        uint itemsAddress = reader.ReadUInt32(address + 8);
        uint flags = reader.ReadUInt32(address + 12);

        List<FlaggedItem> items = new List<FlaggedItem>();
        uint pointer = itemsAddress;
        uint itemAddress;

        while ((itemAddress = reader.ReadUInt32(pointer)) != 0)
        {
            FlaggedItem item = this.ReadItem(reader, itemAddress);
            items.Add(item);
            pointer += 4;
        }

        return new FeatureDescriptor(name, description, items.ToArray(), flags);
    }

    /// <summary>
    /// The kind byte is at +0, bytes +1 to +3 are not read, and the id is at +4. Most kinds
    /// continue with a flag byte at +8 and a name pointer at +12.
    /// </summary>
    private FlaggedItem ReadItem(BinaryDataReader reader, uint address)
    {
        NodeKind kind = (NodeKind)reader.ReadByte(address);
        uint id = reader.ReadUInt32(address + 4);

        switch (kind)
        {
            case NodeKind.ByteText:
                int labelFlag = reader.ReadByte(address + 8);
                string labelText = reader.ReadStringAt(address + 12);
                return new LabeledItem(id, labelFlag, labelText);

            case NodeKind.FloatRecord:
                int measuredFlag = reader.ReadByte(address + 8);
                string measuredName = reader.ReadStringAt(address + 12);
                // The bounds are stored as big-endian 32-bit floats, which ReadSingle byte-swaps
                // before conversion.
                float minimum = reader.ReadSingle(address + 16);
                float maximum = reader.ReadSingle(address + 20);
                string unit = reader.ReadStringAt(address + 24);
                string format = reader.ReadStringAt(address + 28);
                return new MeasuredItem(id, measuredFlag, measuredName, minimum, maximum, unit, format);

            case NodeKind.IntTriple:
                int rangedFlag = reader.ReadByte(address + 8);
                string rangedName = reader.ReadStringAt(address + 12);
                int first = reader.ReadInt32(address + 16);
                int second = reader.ReadInt32(address + 20);
                int third = reader.ReadInt32(address + 24);
                return new RangedItem(id, rangedFlag, rangedName, first, second, third);

            case NodeKind.TextPair:
                int pairFlag = reader.ReadByte(address + 8);
                string key = reader.ReadStringAt(address + 12);
                string value = reader.ReadStringAt(address + 16);
                return new KeyValueItem(id, pairFlag, key, value);

            case NodeKind.IntText:
                int captionFlag = reader.ReadByte(address + 8);
                string caption = reader.ReadStringAt(address + 12);
                return new CaptionItem(id, captionFlag, caption);

            // This kind has no flag byte, so its string pointer sits at +8 instead of +12.
            case NodeKind.Text:
                string tag = reader.ReadStringAt(address + 8);
                return new TaggedItem(id, tag);
                
            case NodeKind.TextRecord:
                int formattedFlag = reader.ReadByte(address + 8);
                string formattedName = reader.ReadStringAt(address + 12);
                string formattedText = reader.ReadStringAt(address + 16);
                // The trailing kind byte follows the two string pointers, at +20.
                int formattedKind = reader.ReadByte(address + 20);
                return new FormattedValue(id, formattedFlag, formattedName, formattedText, formattedKind);

            case NodeKind.IntTextPair:
                int describedFlag = reader.ReadByte(address + 8);
                string describedName = reader.ReadStringAt(address + 12);
                string describedText = reader.ReadStringAt(address + 16);
                return new DescribedItem(id, describedFlag, describedName, describedText);

            // A kind byte above 7 ends up here, and the exception propagates out of the
            // constructor, so no partial tree is returned.
            default:
                throw new Exception(StringTable.GetString(61729));
        }
    }
}
