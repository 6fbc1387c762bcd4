/// <summary>
/// The constructors set exactly one of Header or Trailer. A default instance has both null and
/// Items null.
/// </summary>
internal struct Segment2
{
    private readonly int offset;
    private readonly TransferOptions header;
    private readonly AccessOptions trailer;
    private readonly Request[] items;

    public readonly int Offset => this.offset;

    public readonly TransferOptions Header => this.header;

    public readonly AccessOptions Trailer => this.trailer;

    public readonly Request[] Items => this.items;

    /// <summary>
    /// This constructor marks a segment that starts the timer in SegmentStore.Begin.
    /// </summary>
    public Segment2(int offset, TransferOptions header, Request[] items)
    {
        this.offset = offset;
        this.header = header;
        this.trailer = null;
        this.items = items;
    }

    /// <summary>
    /// This constructor marks a segment that takes the lock in SegmentStore.Begin.
    /// </summary>
    public Segment2(int offset, AccessOptions trailer, Request[] items)
    {
        this.offset = offset;
        this.header = null;
        this.trailer = trailer;
        this.items = items;
    }
}
