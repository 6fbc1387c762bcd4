/*
 * Builds a provider whose display name, summary and lookup key are read from StringTable by
 * numeric id and whose ItemType is SessionProcedureTwo. Its constructor passes
 * VolkswagenEcmProfileB and then all sixteen CalibrationVariant types to AddEntry.
 */
using System;

class OpcodeTableEight : EcuProvider
{
    /// <summary>
    /// These properties are expression-bodied, so every read calls StringTable.GetString again
    /// instead of keeping the first result.
    /// </summary>
    public override string DisplayName => StringTable.GetString(48147);
    public override string Summary => StringTable.GetString(48206);
    public override string LookupKey => StringTable.GetString(48317);
    public override Type ItemType => typeof(SessionProcedureTwo);

    public OpcodeTableEight()
    {
        // Each AddEntry call gets a freshly constructed object, so no entry instance is shared
        // with another table. The variant order here differs from the other tables.
        AddEntry(new VolkswagenEcmProfileB());

        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant4());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant16());
    }
}
