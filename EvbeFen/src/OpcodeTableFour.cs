/*
 * Declares a provider typed to SessionProcedureTwo whose name, summary and lookup key are fetched
 * from StringTable by numeric id. Its constructor passes LogRecordDefinition and then each of the
 * sixteen CalibrationVariant types to AddEntry.
 */
using System;

class OpcodeTableFour : EcuProvider
{
    public override string DisplayName => StringTable.GetString(47324);
    public override string Summary => StringTable.GetString(49091);
    public override string LookupKey => StringTable.GetString(49129);
    public override Type ItemType => typeof(SessionProcedureTwo);

    public OpcodeTableFour()
    {
        // Same leading entry as OpcodeTableFive, but this table adds no LittleEndianRecord.
        AddEntry(new LogRecordDefinition());

        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant4());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant16());
    }
}
