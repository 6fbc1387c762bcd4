/// <summary>
/// The live tuning session the slider screens take as the current session (registered by the
/// settings manager; the twin of ChartSeries). Only its making is here: its values are read and
/// written through the ROM value reader, whose commands are not in the code.
/// </summary>
internal class PriceSession : BaseService
{
    public PriceSession(IEcuSession vehicleInterface, EcuProvider provider) : base(vehicleInterface, provider)
    {
    }
}
