/*
 * Category with StringTable-backed name, summary and lookup key; its constructor adds exactly one
 * profile entry and then invokes the inherited Initialize hook, which does nothing.
 */
using System.Text;

class NavigateCommandGroup : CommandGroupBase
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48265);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48295);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48331);
        }
    }

    public NavigateCommandGroup()
    {
        AddEntry(new EcuProfileDelta());
        Initialize();
    }
}
