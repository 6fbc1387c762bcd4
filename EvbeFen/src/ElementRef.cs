/// <summary>
/// Read-only pair of a ByteMode element and a byte slot number, both set once by the constructor.
/// </summary>
internal struct ElementRef
{
    private readonly ByteMode element;
    private readonly byte slot;

    public ByteMode Element
    {
        get { return element; }
    }

    public byte Slot
    {
        get { return slot; }
    }

    public ElementRef(ByteMode element, byte slot)
    {
        this.element = element;
        this.slot = slot;
    }
}
