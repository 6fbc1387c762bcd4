namespace EvbeFen
{
    /// <summary>
    /// How a module's VIN is read.
    /// </summary>
    public enum VinType : int
    {
        ObdStandard = 0,
        Bosch = 1,
        HondaKeihin = 2,
        Drabetix = 3,
        DrabetixKline = 4,
        VehicleManufacturerEcuSoftwareNumber = 5,
    }
}
