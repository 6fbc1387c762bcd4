/// <summary>
/// A module's session given by two numbers (a profile's session, the one the status reporter enters
/// when the module refuses a request in its current session): the two bytes follow the session control
/// service, as with generation A's RangeFrameValidator.
/// </summary>
internal class SegmentTransform : ByteTransform
{
    public SegmentTransform(int first, int second) : base(new[] { (byte)first, (byte)second })
    {
    }
}
