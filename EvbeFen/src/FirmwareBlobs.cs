/// <summary>
/// Ten shared static readonly byte arrays; readonly fixes only each array reference, so code
/// holding one can still change its bytes.
/// </summary>
internal static class FirmwareBlobs {
	public static readonly byte[] Blob1;
	public static readonly byte[] Blob2;
	public static readonly byte[] Blob3;
	public static readonly byte[] Blob4;
	public static readonly byte[] Blob5;
	public static readonly byte[] Blob6;
	public static readonly byte[] Blob7;
	public static readonly byte[] Blob8;
	public static readonly byte[] Blob9;
	public static readonly byte[] Blob10;
}
