/// <summary>
/// Colour theme of the app, picked from the selected tuner (see ThemeFactory).
/// </summary>
enum ThemeKind
{
    Default,
    DarkYellow,
    DarkWhite,
    DarkGreen,
    DarkBlue,
    Blue,
    Navy,
    Variant1,
    Variant2,
    Variant3,
    Variant4,
    Variant5,
    Variant6,
}
