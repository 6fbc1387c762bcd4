/// <summary>
/// Pairs an ECU with one of its log parameters; copied by value.
/// </summary>
internal struct ParamChoice
{
    public EcuInfo2 Ecu;
    public EvbeFen.Logging.LogParam Param;
}
