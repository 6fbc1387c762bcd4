/// <summary>
/// Three plain structs of public int or bool fields with no methods; assignment copies them, so
/// changing a copy leaves the original unchanged.
/// </summary>
internal struct TimingParams {
	public int Min;
	public int Max;
	public int Step;
	public int Window;
	public int Offset;
}

internal struct FlagSet {
	public bool Flag1;
	public bool Flag2;
	public bool Flag3;
	public bool Flag4;
	public bool Flag5;
	public bool Flag6;
	public bool Flag7;
	public bool Flag8;
	public bool Flag9;
	public bool Flag10;
	public bool Flag11;
	public bool Flag12;
	public bool Flag13;
}

internal struct RangeValues {
	public int Start;
	public int End;
	public int Low;
	public int High;
}
