namespace EvbeFen
{
    /// <summary>
    /// How a module's calibration id is read. Vehicle recognition files name these members.
    /// </summary>
    public enum CalibrationIdType : int
    {
        ObdStandard = 0,
        ObdStandardFirst6 = 1,
        DrabetixKline = 2,
        DrabetixPartNumber = 3,
        DrabetixPartNumberV2 = 4,
        DrabetixStdPartNumber = 5,
        MitsubishiHwPartNumber = 6,
        MitsubishiHwSwPartNumber = 7,
        Honda = 8,
        HondaHwPartNumber = 9,
        HondaSwVersion = 10,
        FordHwPartNumber = 11,
        FordSwPartNumber = 12,
        FordSerialNumber = 13,
        FordEcuPartNumber = 14,
        FordIdekCode = 15,
        SSM = 16,
        ToyotaAppId = 17,
        BmwHwPartNumber = 18,
        BmwBtldPartNumber = 19,
        BmwCalPartNumber = 20,
        Volkswagen = 21,
        SoftwareNumber = 22,
    }
}
