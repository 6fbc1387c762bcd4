/*
 * Category whose name, summary and lookup key are read from StringTable by fixed ids; the
 * constructor adds one profile entry, then calls the base Initialize hook.
 */
using System.Text;

class BuildCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48504);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48186);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48169);
        }
    }

    public BuildCommandGroup()
    {
        AddEntry(new EcuProfileBravo());
        Initialize();
    }
}
