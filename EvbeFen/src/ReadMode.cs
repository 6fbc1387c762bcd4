/// <summary>
/// Consecutive values 0 to 5: the control an input setting shows (SettingsAdapter); 0 is an
/// inactive setting, the rest follow the row order of the adapter's view types.
/// </summary>
internal enum ReadMode : int
{
    Mode0 = 0,
    Toggle = 1,
    Slider = 2,
    Counter = 3,
    Choice = 4,
    Button = 5,
}
