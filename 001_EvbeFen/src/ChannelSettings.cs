/// <summary>
/// One custom input channel of a control unit's licence record; a channel with no owner is unused.
/// </summary>
internal class ChannelSettings
{
    public uint Owner { get; set; }
}
