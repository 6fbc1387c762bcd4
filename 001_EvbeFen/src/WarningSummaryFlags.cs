/// <summary>
/// Thirteen booleans copied by value; a default instance has all flags false.
/// </summary>
internal struct WarningSummaryFlags
{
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
