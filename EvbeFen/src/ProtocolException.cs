/*
 * Reports protocol errors from a message or raw bytes, shown as spaced hex after a prefix from
 * StringTable; since it derives from UnsupportedCommandException, handlers for that type also
 * catch it.
 */
using System;

internal class ProtocolException : UnsupportedCommandException
{
    public ProtocolException(string msg) : base(msg)
    {
    }

    public ProtocolException(string msg, Exception innerException) : base(msg, innerException)
    {
    }

    public ProtocolException(byte[] binaryData) : base(ConvertToString(binaryData))
    {
    }

    public ProtocolException(byte[] binaryData, Exception innerException) : base(ConvertToString(binaryData), innerException)
    {
    }

    private static string ConvertToString(byte[] binaryData)
    {
        // For example, bytes {0x1A, 0xFF} become "1A FF".
        string stringRepresentation = BitConverter.ToString(binaryData).Replace('-', ' ');
        return StringTable.GetString(26532) + stringRepresentation;
    }
}
