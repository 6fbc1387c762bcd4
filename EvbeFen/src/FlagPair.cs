/// <summary>
/// Two flags of a feature switch as the control unit reports them: whether it is set and whether it
/// is offered.
/// </summary>
internal class FlagPair
{
    public bool IsSet { get; set; }
    public bool IsVisible { get; set; }
}
