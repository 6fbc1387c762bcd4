/// <summary>
/// Names seven module kinds; None is zero and the default, and the rest run from 1 to 6.
/// </summary>
internal enum ModuleKind : int
{
    None = 0,
    Engine = 1,
    Transmission = 2,
    Brakes = 3,
    Body = 4,
    Chassis = 5,
    Gateway = 6,
}
