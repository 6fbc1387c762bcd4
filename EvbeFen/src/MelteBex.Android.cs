/*
 * Pairs a LogLevel with an EnableState in a mutable value type, and compares two pairs field by
 * field.
 */
#nullable enable
internal struct KeyPair : System.IEquatable<KeyPair>
{
    private LogLevel keyField;
    private EnableState valueField;

    public LogLevel Key
    {
        readonly get
        {
            return keyField;
        }
        set
        {
            keyField = value;
        }
    }

    public EnableState Value
    {
        readonly get
        {
            return valueField;
        }
        set
        {
            valueField = value;
        }
    }

    /// <summary>
    /// Pairs are equal only when Key and Value both match; Key is checked first and a mismatch
    /// returns false at once.
    /// </summary>
    public bool Equals(KeyPair other)
    {
        if (other.Key != Key)
        {
            return false;
        }

        if (other.Value != Value)
        {
            return false;
        }

        return true;
    }
}
