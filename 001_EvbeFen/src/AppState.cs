/// <summary>
/// The ROM flash and ROM read session the flash screens take as the current session (registered by
/// the settings manager). Only its making is here: flashing, reading and the lock and original-ROM
/// checks need the modules' flash engines, which are not in the code.
/// </summary>
internal class AppState : BaseService
{
    public AppState(IEcuSession vehicleInterface, EcuProvider provider) : base(vehicleInterface, provider)
    {
    }
}
