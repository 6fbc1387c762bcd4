/// <summary>
/// The vehicles TypeFactory registers as ScriptStageOne..Ten and that the code does not hold, one
/// family in one file: EcuProviders with a parameterless constructor like the other vehicles, no
/// entries, no names and the base's defaults (not supported).
/// </summary>
internal class ScriptStageOne : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageTwo : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageThree : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageFour : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageFive : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageSix : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageSeven : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageEight : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageNine : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}

internal class ScriptStageTen : EcuProvider
{
    public override string DisplayName => null;
    public override string Summary => null;
    public override string LookupKey => null;
}
