/*
 * Category reading name, summary and lookup key from StringTable by fixed ids; the constructor
 * registers one data block definition, then calls the empty Initialize hook from the base.
 */
using System.Text;

class HelpCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(41110);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(42836);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(42820);
        }
    }

    public HelpCommandGroup()
    {
        AddEntry(new DataBlockDefinition1());
        Initialize();
    }
}
