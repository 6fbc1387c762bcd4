/// <summary>
/// One custom input channel of a control unit's licence record; a channel with no owner is unused.
/// What the custom inputs screen shows of it: its kind (0 gets no row), its command (how it is
/// set), text, range and step, and its choices (one a line).
/// </summary>
internal class ChannelSettings
{
    public uint Owner { get; set; }
    public int Kind { get; set; }
    public CommandId Command { get; set; }
    public string Description { get; set; }
    public string Unit { get; set; }
    public string Options { get; set; }
    public float RangeFrom { get; set; }
    public float RangeTo { get; set; }
    public int MinValue { get; set; }
    public int MaxValue { get; set; }
    public int Step { get; set; }
}
