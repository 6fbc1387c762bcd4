/// <summary>
/// Headers carrying an id, final flag, offset and payload, plus frames holding a total length and
/// chunk arrays.
/// </summary>
struct PacketHeader
{
	public uint Id { get; set; }
	public bool IsFinal { get; set; }
	public uint Offset { get; set; }
	public byte[] Payload { get; set; }
}

/// <summary>
/// Both values are set only by the constructor, and the chunk array reference is kept as given.
/// </summary>
class FrameData
{
	uint totalCount;
	byte[][] arrECG;

	public uint TotalLength
	{
		get => totalCount;
		private set => totalCount = value;
	}

	public byte[][] Chunks
	{
		get => arrECG;
		private set => arrECG = value;
	}

	public FrameData(uint length, byte[][] entities)
	{
		TotalLength = length;
		Chunks = entities;
	}
}
