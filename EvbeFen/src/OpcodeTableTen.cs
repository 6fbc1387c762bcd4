/*
 * Creates a provider typed to SessionProcedureTwo whose strings come from StringTable ids. Its
 * constructor adds VolkswagenProfile, then the sixteen CalibrationVariant types, with
 * LittleEndianRecord placed right after CalibrationVariant1.
 */
using System;

class OpcodeTableTen : EcuProvider
{
    public override string DisplayName => StringTable.GetString(41909);
    public override string Summary => StringTable.GetString(41506);
    public override string LookupKey => StringTable.GetString(41600);
    public override Type ItemType => typeof(SessionProcedureTwo);

    public OpcodeTableTen()
    {
        AddEntry(new VolkswagenProfile());

        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant16());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant4());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant1());
        // Like OpcodeTableFive, this table includes LittleEndianRecord among its variants; the
        // other SessionProcedureTwo tables shown do not.
        AddEntry(new LittleEndianRecord());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant7());
    }
}
