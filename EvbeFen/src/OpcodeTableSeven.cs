/*
 * Forms a provider typed to SessionProcedureTwo, with its display name, summary and lookup key
 * resolved through StringTable ids. Its constructor adds VolkswagenEcmProfileA and then the
 * sixteen CalibrationVariant types via AddEntry.
 */
using System;

class OpcodeTableSeven : EcuProvider
{
    public override string DisplayName => StringTable.GetString(48520);
    public override string Summary => StringTable.GetString(48560);
    public override string LookupKey => StringTable.GetString(48598);
    public override Type ItemType => typeof(SessionProcedureTwo);

    public OpcodeTableSeven()
    {
        // Apart from the string ids, only this leading profile and the variant order set this
        // table apart from OpcodeTableEight and OpcodeTableFour.
        AddEntry(new VolkswagenEcmProfileA());

        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant16());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant4());
    }
}
