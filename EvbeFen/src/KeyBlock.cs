/*
 * Holds a set of ValueRange subkeys with a decrypting flag and an index, and compares them by
 * value. The alias properties expose the same storage under other names, so reads through either
 * name see the same data.
 */
using System;

internal class KeyBlock : IEquatable<KeyBlock>
{
    public ValueRange[] Subkeys { get; set; }
    public bool Decrypting { get; set; }
    /// <summary>
    /// This stays -1 until a value is set.
    /// </summary>
    public int Index { get; set; } = -1;

    // The names the other generation's boost controller reads them by.
    public ValueRange[] Segments => Subkeys;
    public int Revision => Index;

    /// <summary>
    /// Both sides need non-null Subkeys, so blocks with null Subkeys are never equal, even a block
    /// compared to itself. Elements are compared in order through ValueRange.Equals, so a null
    /// element on this side throws.
    /// </summary>
    public bool Equals(KeyBlock other)
    {
        if (other == null)
        {
            return false;
        }

        if (this.Subkeys == null)
        {
            return false;
        }

        if (other.Subkeys == null)
        {
            return false;
        }

        if (this.Decrypting != other.Decrypting)
        {
            return false;
        }

        if (this.Subkeys.Length != other.Subkeys.Length)
        {
            return false;
        }

        for (int i = 0; i < this.Subkeys.Length; i++)
        {
            if (!this.Subkeys[i].Equals(other.Subkeys[i]))
            {
                return false;
            }
        }

        if (this.Index != other.Index)
        {
            return false;
        }

        return true;
    }
}

internal class ValueRange : IEquatable<ValueRange>
{
    public decimal Value { get; set; }
    public decimal Min { get; set; }
    public decimal Max { get; set; }

    // The other generation's names: the value, and the slider's lower and upper ends.
    public decimal LowerBound { get => Value; set => Value = value; }
    public decimal UpperBound => Min;
    public decimal Increment => Max;

    public bool Equals(ValueRange other)
    {
        if (other == null)
        {
            return false;
        }

        if (this.Value != other.Value)
        {
            return false;
        }

        if (this.Min != other.Min)
        {
            return false;
        }

        if (this.Max != other.Max)
        {
            return false;
        }

        return true;
    }
}
