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
    // The TPMS reader's and screen's steps.
    Idle = 6,
    Write = 7,
    Complete = 8,
    Verify = 9,
    Failed = 10,
}
