/// <summary>
/// System letter of a trouble code. Body to Network are 0 to 3, the index of their letter
/// (B, C, P, U); Raw marks a code kept as a plain number and has no letter.
/// </summary>
internal enum CodePrefix : int
{
    Raw = -1,
    Body = 0,
    Chassis = 1,
    Powertrain = 2,
    Network = 3,
}
