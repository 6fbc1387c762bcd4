/*
 * Declares an abstract byte transport that subclasses open, close, write through and report
 * incoming bytes from via an event, along with that event's byte-carrying argument and a
 * message-only exception.
 */
using System;

internal abstract class Transport2
{
    private int timeout = 0;

    public abstract event EventHandler<DataReceivedEventArgs> DataReceived;

    public abstract void Open();
    public abstract void Close();

    public abstract bool IsConnected { get; }

    public abstract void Write2(byte[] buffer, int offset, int count);

    /// <summary>
    /// Backed by the base field and zero until set; subclasses may override both accessors.
    /// </summary>
    public virtual int Timeout
    {
        get { return timeout; }
        set { timeout = value; }
    }
}

internal partial class DataReceivedEventArgs : EventArgs
{
    private byte[] data = null;
    /// <summary>
    /// Raw bytes recieved from device.
    /// </summary>
    public byte[] Data
    {
        get { return this.data; }

        private set { this.data = value; }
    }
}

internal class TransportException : Exception
{
    public TransportException(string message)
        : base(message)
    {
    }
}
