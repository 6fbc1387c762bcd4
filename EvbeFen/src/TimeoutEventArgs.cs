/*
 * Immutable event data carrying a text, an enabled flag and a timeout, all fixed at construction.
 */
using System;
internal class TimeoutEventArgs : EventArgs
{
    private readonly string text;
    private readonly bool enabled;
    private readonly int timeout;
    public string Text
    {
        get { return text; }
    }
    public bool Enabled
    {
        get { return enabled; }
    }
    public int Timeout
    {
        get { return timeout; }
    }
    /// <summary>
    /// Timeout defaults to 2000 when omitted; no range check is made.
    /// </summary>
    public TimeoutEventArgs(string text, bool enabled, int timeout = 2000)
    {
        this.text = text;
        this.enabled = enabled;
        this.timeout = timeout;
    }
}
