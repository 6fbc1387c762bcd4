/// <summary>
/// Colour theme of the app, picked from the selected tuner (see ThemeFactory). The tuner parser
/// (ModelParser) names the six themes Variant1..6, in the order the factory lists them.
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
    Variant1 = DarkYellow,
    Variant2 = DarkWhite,
    Variant3 = DarkGreen,
    Variant4 = DarkBlue,
    Variant5 = Blue,
    Variant6 = Navy,
}
