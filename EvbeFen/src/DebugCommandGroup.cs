/*
 * Category with name, summary and lookup key fetched from StringTable; the constructor registers a
 * single data block definition and then calls the inherited, empty Initialize hook.
 */
using System.Text;

class DebugCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(42960);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(42993);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(42977);
        }
    }

    public DebugCommandGroup()
    {
        AddEntry(new DataBlockDefinition4());
        Initialize();
    }
}
