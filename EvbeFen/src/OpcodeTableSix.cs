/// <summary>
/// Provider with StringTable-backed name, summary and key and no ItemType override. The ten
/// follow-on profiles its constructor adds are the same types that OpcodeTableEleven adds, in
/// another order and behind a different first entry.
/// </summary>
class OpcodeTableSix : EcuProvider
{
    public override string DisplayName => StringTable.GetString(48875);
    public override string Summary => StringTable.GetString(48489);
    public override string LookupKey => StringTable.GetString(48534);

    public OpcodeTableSix()
    {
        // DrabetixEcmCalibration is the first entry; the ten auxiliary, TCM and TPMS profiles
        // follow.
        AddEntry(new DrabetixEcmCalibration());

        AddEntry(new AuxProfileLabeled());
        AddEntry(new AuxProfileSimple());
        AddEntry(new AuxProfileTimed());
        AddEntry(new TcmProfile());
        AddEntry(new TpmsProfile());
        AddEntry(new AuxProfileCompact());
        AddEntry(new AuxProfileStandard());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new AuxProfileShort());
        AddEntry(new AuxProfileExtended());
    }
}
