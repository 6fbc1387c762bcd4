/// <summary>
/// Names two uint slots; Primary is 0 and so is the default value.
/// </summary>
internal enum ChannelSlot : uint
{
    Primary = 0,
    Secondary = 1,
}
