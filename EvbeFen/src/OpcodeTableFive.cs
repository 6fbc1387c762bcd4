/*
 * Sets up a provider typed to SessionProcedureTwo whose text properties come from StringTable by
 * id. Its constructor passes LogRecordDefinition first, then the sixteen CalibrationVariant types,
 * with LittleEndianRecord placed between CalibrationVariant15 and CalibrationVariant4.
 */
using System;

class OpcodeTableFive : EcuProvider
{
    public override string DisplayName => StringTable.GetString(48643);
    public override string Summary => StringTable.GetString(48820);
    public override string LookupKey => StringTable.GetString(48853);
    /// <summary>
    /// ItemType is fixed to SessionProcedureTwo here, as in every other table shown that lists
    /// CalibrationVariant entries.
    /// </summary>
    public override Type ItemType => typeof(SessionProcedureTwo);

    public OpcodeTableFive()
    {
        AddEntry(new LogRecordDefinition());

        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant16());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant15());
        // LittleEndianRecord sits among the variants rather than first, so moving it changes its
        // position in the AddEntry sequence.
        AddEntry(new LittleEndianRecord());
        AddEntry(new CalibrationVariant4());
    }
}
