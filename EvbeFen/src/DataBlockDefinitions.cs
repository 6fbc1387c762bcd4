/// <summary>
/// The data block definitions the Help, Tools, Window and Debug command groups add and that the
/// code does not hold, one family in one file: plain EcuInfo2 profiles.
/// </summary>
internal class DataBlockDefinition1 : EcuInfo2
{
}

internal class DataBlockDefinition2 : EcuInfo2
{
}

internal class DataBlockDefinition3 : EcuInfo2
{
}

internal class DataBlockDefinition4 : EcuInfo2
{
}
