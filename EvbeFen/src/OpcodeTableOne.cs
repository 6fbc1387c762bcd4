/// <summary>
/// Provider with StringTable-backed name, summary and key whose constructor adds just one entry, a
/// new AbsProfile.
/// </summary>
class OpcodeTableOne : EcuProvider
{
    public override string DisplayName => StringTable.GetString(47414);
    public override string Summary => StringTable.GetString(47443);
    public override string LookupKey => StringTable.GetString(47498);

    public OpcodeTableOne()
    {
        AddEntry(new AbsProfile());
    }
}
