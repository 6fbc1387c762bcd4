/// <summary>
/// Builds a seven-byte frame sent with code 35: byte 36, then the 32-bit address and the 16-bit
/// length, most significant byte first. For example, address 0x00102030 with length 16 gives 36,
/// 0x00, 0x10, 0x20, 0x30, 0x00, 0x10.
/// </summary>
internal class ReadFrameCommand : BasicLogSource
{
	public override string[] LookupNames => lookupNames;

	private readonly string[] lookupNames = new string[1] { ParameterNames.NameFor8708 };

	public ReadFrameCommand(Session session)
		: base(session)
	{
	}

	protected override Request BuildFrame(uint address, int length)
	{
		byte[] array = new byte[7];
		array[0] = 36;
		array[1] = (byte)(address >> 24);
		array[2] = (byte)(address >> 16);
		array[3] = (byte)(address >> 8);
		array[4] = (byte)address;
		array[5] = (byte)(length >> 8);
		array[6] = (byte)length;
		return new Request(35, array);
	}
}
