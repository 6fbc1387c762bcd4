internal class AlternateCommandProcessor : RequestHandlerBase
{
    readonly byte[] calibrationBuffer = new byte[1048576];

    public override string AccessCode { get { return StringTable.GetString(27512); } }
    public override string ServiceName { get { return StringTable.GetString(27504); } }
    public override byte[] CalibrationData { get { return calibrationBuffer; } }
}
