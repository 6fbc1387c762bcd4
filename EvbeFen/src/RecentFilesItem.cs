/*
 * Category with name, summary and lookup key read from StringTable; the constructor adds one
 * K-line profile entry and keeps the ItemType inherited from EcuProvider.
 */
using System.Text;

class RecentFilesItem : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(41776);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(41761);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(41808);
        }
    }

    public RecentFilesItem()
    {
        AddEntry(new DrabetixKlineLargeEcuProfile());
    }
}
