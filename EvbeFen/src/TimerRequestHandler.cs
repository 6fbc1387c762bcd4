/// <summary>
/// The simulator TypeRegistry names TimerRequestHandler: the one in DrareTo.Droid (clears, DTC
/// status, a timed routine 1 and tester present).
/// </summary>
internal class TimerRequestHandler : DrareTo.Droid.TimerRequestHandler
{
}
