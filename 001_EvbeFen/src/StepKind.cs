/// <summary>
/// Steps run Init through Finish in ascending order, so numeric comparison gives order.
/// </summary>
internal enum StepKind : int
{
    Init = 0,
    Prepare = 1,
    Run = 2,
    Check = 3,
    Commit = 4,
    Finish = 5,
}
