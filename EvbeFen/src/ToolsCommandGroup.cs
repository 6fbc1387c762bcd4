/*
 * Category fetching its name, summary and lookup key from StringTable; the constructor registers
 * one data block definition and then calls the base class's empty Initialize hook.
 */
using System.Text;

class ToolsCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(42872);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(42855);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(42904);
        }
    }

    public ToolsCommandGroup()
    {
        AddEntry(new DataBlockDefinition2());
        Initialize();
    }
}
