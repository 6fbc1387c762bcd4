/// <summary>
/// Provider with StringTable-backed name, summary and key whose constructor adds a single new
/// AbsEndianAltProfile.
/// </summary>
class OpcodeTableTwo : EcuProvider
{
    public override string DisplayName => StringTable.GetString(47601);
    public override string Summary => StringTable.GetString(47128);
    public override string LookupKey => StringTable.GetString(47120);

    public OpcodeTableTwo()
    {
        AddEntry(new AbsEndianAltProfile());
    }
}
