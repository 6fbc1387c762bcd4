using System;

/// <summary>
/// Immutable payload for a notification; values are fixed at construction.
/// </summary>
internal class NotificationEventArgs : EventArgs
{
	private readonly string displayText;

	private readonly bool isPersistent;

	private readonly int timeoutMs;

	public string DisplayText => displayText;

	public bool IsPersistent => isPersistent;

	public int TimeoutMs => timeoutMs;

	/// <summary>
	/// timeoutMs defaults to 2000, two seconds.
	/// </summary>
	public NotificationEventArgs(string displayText, bool isPersistent, int timeoutMs = 2000)
	{
		this.displayText = displayText;
		this.isPersistent = isPersistent;
		this.timeoutMs = timeoutMs;
	}
}
