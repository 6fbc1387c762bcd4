/*
 * Mutable record of a flag, a byte level and an integer index, compared field by field through
 * IEquatable.
 */
using System;

internal class StatusFlags : IEquatable<StatusFlags>
{
    private bool flag;
    private byte level;
    /// <summary>
    /// Starts at -1 rather than 0, so a fresh instance is not equal to one whose Index was set to
    /// 0.
    /// </summary>
    private int index = -1;

    public bool Flag
    {
        get { return flag; }
        set { flag = value; }
    }

    public byte Level
    {
        get { return level; }
        set { level = value; }
    }

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public bool Equals(StatusFlags other)
    {
        if (Flag != other.Flag)
            return false;

        if (Level != other.Level)
            return false;

        if (Index != other.Index)
            return false;

        return true;
    }
}
