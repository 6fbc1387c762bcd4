/*
 * Carries a message to event handlers and lets them set Proceed, which starts true, so a handler
 * that does nothing keeps it true.
 */
using System;

internal class PromptEventArgs : EventArgs
{
    private readonly string message;
    private bool proceed = true;

    public PromptEventArgs(string coo)
    {
        message = coo;
    }

    public string Message
    {
        get { return message; }
    }

    public bool Proceed
    {
        get { return proceed; }
        set { proceed = value; }
    }
}
