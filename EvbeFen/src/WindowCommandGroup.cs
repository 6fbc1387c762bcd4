/*
 * Category whose display strings come from StringTable by fixed ids; the constructor adds a single
 * data block definition and then calls the Initialize hook, which is empty in the base.
 */
using System.Text;

class WindowCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(42893);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(42937);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(42922);
        }
    }

    public WindowCommandGroup()
    {
        AddEntry(new DataBlockDefinition3());
        Initialize();
    }
}
