/// <summary>
/// Provider with StringTable-backed name, summary and key whose constructor adds BufferLimits and
/// then eight profiles. Three of them, AuxModuleProfile, AuxProfileBasic and AuxProfileMasked, are
/// added by no other table here.
/// </summary>
class OpcodeTableThree : EcuProvider
{
    public override string DisplayName => StringTable.GetString(47112);
    public override string Summary => StringTable.GetString(47244);
    public override string LookupKey => StringTable.GetString(47268);

    public OpcodeTableThree()
    {
        AddEntry(new BufferLimits());

        AddEntry(new TcmProfile());
        AddEntry(new AuxProfileStandard());
        AddEntry(new AuxModuleProfile());
        AddEntry(new AuxProfileBasic());
        AddEntry(new AuxProfileSimple());
        AddEntry(new AuxProfileMasked());
        AddEntry(new AuxProfileExtended());
        AddEntry(new AuxProfileFlagged());
    }
}
