using System;

partial class DataReceivedEventArgs : EventArgs
{
	/// <summary>
	/// Holds the array the sender passed in, so handlers share it with the sender rather than
	/// getting a copy.
	/// </summary>
	public byte[] Payload { get; private set; }

	public DataReceivedEventArgs(byte[] payload)
	{
		Payload = payload;
		// The array is stored as given, not copied, so later changes by the sender show through
		// Data too.
		Data = payload;
	}
}
