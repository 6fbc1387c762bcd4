/// <summary>
/// The record kinds SearchCommandGroup adds and that the code does not hold, one family in one
/// file: plain EcuInfo2 profiles.
/// </summary>
internal class RecordKind1840 : EcuInfo2
{
}

internal class RecordKind1847 : EcuInfo2
{
}

internal class RecordKind1888 : EcuInfo2
{
}

internal class RecordKindPrimary : EcuInfo2
{
}
