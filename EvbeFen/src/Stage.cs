/// <summary>
/// Ten consecutive stages, 0 to 9; each hex literal equals its decimal value.
/// </summary>
internal enum Stage : int
{
    Stage0 = 0x00,
    Stage1 = 0x01,
    Stage2 = 0x02,
    Stage3 = 0x03,
    Stage4 = 0x04,
    Stage5 = 0x05,
    Stage6 = 0x06,
    Stage7 = 0x07,
    Stage8 = 0x08,
    Stage9 = 0x09,
}
