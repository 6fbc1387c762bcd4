/// <summary>
/// A vehicle-wide procedure (a provider's ItemType, an ECU's ProcedureType): made on the vehicle
/// interface and run once through Execute.
/// </summary>
internal abstract class ProcedureBase
{
    protected ProcedureBase(IEcuSession session)
    {
        VehicleInterface = session;
    }

    protected IEcuSession VehicleInterface { get; }

    public abstract void Execute();
}
