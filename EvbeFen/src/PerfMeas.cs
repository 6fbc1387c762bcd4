/// <summary>
/// The measurements of a performance run; a list row's index is the value (MeasurementDetailController).
/// </summary>
public enum PerfMeas
{
    Time0To30mph,
    Time0To60mph,
    Time0To100mph,
    Time60To130mph,
    Time0ToQuarterMile,
    Time0ToHalfMile,
    Time0To100kph,
    Time0To200kph,
    Time0To300kph,
    Time100To200kph,
    Time200To300kph,
    Time0To400m,
    SpeedMax
}
