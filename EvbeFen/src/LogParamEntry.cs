/// <summary>
/// Holds one logged parameter's name, channel settings, index and scale.
/// </summary>
internal class LogParamEntry
{
	public string Name { get; set; }

	public ChannelSettings Descriptor { get; set; }

	public int Index { get; set; }

	public float Scale { get; set; }
}
