/// <summary>
/// Primary is zero, the default channel.
/// </summary>
internal enum ChannelKind : uint
{
    Primary = 0,
    Secondary = 1,
}
