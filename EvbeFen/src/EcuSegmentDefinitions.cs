/// <summary>
/// The ECU segment definitions MenuBuilder and FileCommandGroup add and that the code does not
/// hold, one family in one file: plain EcuInfo2 profiles; their segments are not in the code.
/// </summary>
internal class EcuSegmentDefinition1 : EcuInfo2
{
}

internal class EcuSegmentDefinition2 : EcuInfo2
{
}

internal class EcuSegmentDefinition3 : EcuInfo2
{
}

internal class EcuSegmentDefinition4 : EcuInfo2
{
}

internal class EcuSegmentDefinition5 : EcuInfo2
{
}

internal class EcuSegmentDefinition6 : EcuInfo2
{
}

internal class EcuSegmentDefinition7 : EcuInfo2
{
}

internal class EcuSegmentDefinition8 : EcuInfo2
{
    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int Next(int code)
    {
        switch (code)
        {
            case 107: return 16;
            default: return -1;
        }
    }
}

internal class EcuSegmentDefinition9 : EcuInfo2
{
}

internal class EcuSegmentDefinition10 : EcuInfo2
{
}

internal class EcuSegmentDefinition11 : EcuInfo2
{
}
