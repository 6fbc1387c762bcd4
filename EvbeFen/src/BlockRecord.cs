/*
 * Holds an active flag, a byte level and an integer code (starting at -1), and counts two records
 * equal only when all three fields match.
 */
using System;

class BlockRecord : System.IEquatable<BlockRecord>
{
    public bool Active { get; set; }

    public byte Level { get; set; }

    public int Code { get; set; } = -1;

    public bool Equals(BlockRecord other)
    {
        var active = Active;
        var otherActive = other.Active;
        if (active != otherActive)
        {
            return false;
        }

        if (Level != other.Level)
        {
            return false;
        }

        if (Code != other.Code)
        {
            return false;
        }

        return true;
    }
}
