using System;

/// <summary>
/// Exception type for slot-level faults. It only carries an optional message.
/// </summary>
internal class SlotFaultException : System.Exception
{
	public SlotFaultException()
	{
	}

	public SlotFaultException(string message) : base(message)
	{
	}
}
