/*
 * Exception carrying a message and optional inner exception, which ProtocolException extends.
 */
using System;

internal class UnsupportedCommandException : Exception
{
    public UnsupportedCommandException(string msg) : base(msg)
    {
    }

    public UnsupportedCommandException(string msg, Exception innerException) : base(msg, innerException)
    {
    }
}
