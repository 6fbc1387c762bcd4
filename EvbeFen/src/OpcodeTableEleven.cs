/// <summary>
/// Provider with StringTable-backed name, summary and key and no ItemType override. Its constructor
/// passes BigEndianProfileAlt first and then ten auxiliary, TPMS and TCM profiles to AddEntry, each
/// as a new instance, in the order written.
/// </summary>
class OpcodeTableEleven : EcuProvider
{
    public override string DisplayName => StringTable.GetString(41675);
    public override string Summary => StringTable.GetString(41713);
    public override string LookupKey => StringTable.GetString(41234);

    public OpcodeTableEleven()
    {
        AddEntry(new BigEndianProfileAlt());
        
        AddEntry(new AuxProfileSimple());
        AddEntry(new AuxProfileTimed());
        AddEntry(new AuxProfileExtended());
        AddEntry(new AuxProfileCompact());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new TpmsProfile());
        AddEntry(new AuxProfileStandard());
        AddEntry(new AuxProfileShort());
        AddEntry(new TcmProfile());
        AddEntry(new AuxProfileLabeled());
    }
}
