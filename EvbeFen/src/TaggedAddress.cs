/*
 * An immutable value pairing a Severity source with a byte index, both set through the
 * constructor.
 */
using System;

struct TaggedAddress
{
    private readonly Severity _source;

    private readonly byte _index;

    public Severity Source => _source;

    public byte Index => _index;

    public TaggedAddress(Severity source, byte index)
    {
        _source = source;
        _index = index;
    }
}
