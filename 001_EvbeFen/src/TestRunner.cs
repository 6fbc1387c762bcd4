/// <summary>
/// The module flash runner the flash screens take as the vehicle's device (registered by the
/// logging preferences manager). Only its making is here: the flash, ROM read and file search
/// members those screens call are not written yet.
/// </summary>
internal class TestRunner : Activatable
{
    public TestRunner(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }
}
