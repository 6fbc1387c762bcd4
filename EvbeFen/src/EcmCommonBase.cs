using EvbeFen;

internal abstract class EcmCommonBase : EcuInfo2
{
	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Ecm;

	public override string Alias => StringTable.GetString(51112);

	public override bool SupportsReadout => true;

	public override CalibrationIdType CalibrationIdKind => CalibrationIdType.ObdStandard;

	public override string[] Aliases => aliases;

	public override bool ChecksumEnabled => true;

	public override byte[] CommandBytesOne => commandBytesOne;

	public override byte[] CommandBytesTwo => commandBytesTwo;

	public override byte[] CommandBytesThree => commandBytesThree;

	public override byte[] CommandBytesFour => commandBytesFour;

	private readonly string[] aliases = new string[1] { StringTable.GetString(50888) };

	private readonly byte[] commandBytesOne = new byte[2] { 176, 63 };

	private readonly byte[] commandBytesTwo = new byte[2] { 176, 62 };

	private readonly byte[] commandBytesThree = new byte[2] { 176, 65 };

	private readonly byte[] commandBytesFour = new byte[2] { 176, 112 };
}
