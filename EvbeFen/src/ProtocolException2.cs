/*
 * An exception type that carries only a message, passed unchanged to Exception.
 */
using System;

class ProtocolException2 : Exception
{
	public ProtocolException2(string message) : base(message)
	{
	}
}
