using System;

/// <summary>
/// A module's session entry given by two numbers (a profile's key transform, the status
/// reporter's reply handling). What it sends is not in the code, so applying it is not supported.
/// </summary>
internal class SegmentTransform : ByteTransform
{
    public SegmentTransform(int first, int second) : base(null)
    {
    }

    public new void Apply(Session session)
    {
        throw new NotSupportedException("The session a segment transform enters is not known");
    }
}
