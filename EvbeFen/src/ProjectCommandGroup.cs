/*
 * Category whose display text comes from StringTable by fixed ids; the constructor registers one
 * profile entry and then calls the base Initialize hook, which has an empty body.
 */
using System.Text;

class ProjectCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48893);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48410);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48465);
        }
    }

    public ProjectCommandGroup()
    {
        AddEntry(new EcuProfileAlpha());
        Initialize();
    }
}
