/// <summary>
/// Provider with StringTable-backed name, summary and key whose constructor adds one entry, a new
/// BigEndianProfile.
/// </summary>
class OpcodeTableNine : EcuProvider
{
    public override string DisplayName => StringTable.GetString(48346);
    public override string Summary => StringTable.GetString(48369);
    public override string LookupKey => StringTable.GetString(41749);

    public OpcodeTableNine()
    {
        AddEntry(new BigEndianProfile());
    }
}
