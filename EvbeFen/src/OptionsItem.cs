/*
 * Category with StringTable-backed name, summary and lookup key; the constructor adds one
 * part-number profile and, unlike CommandGroupBase subclasses, calls no Initialize.
 */
using System.Text;

class OptionsItem : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(41796);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(41845);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(41828);
        }
    }

    public OptionsItem()
    {
        AddEntry(new DrabetixPartNumberEcuProfile());
    }
}
