/*
 * An abstract byte transport: subclasses open, close, report connection state, write a byte range
 * and raise DataReceived for incoming data.
 */
using System;

abstract class Transport2
{
    int _timeout;

    public abstract event EventHandler<DataReceivedEventArgs> DataReceived;

    public abstract void Open();

    public abstract void Close();

    public abstract bool IsConnected { get; }

    public abstract void Write2(byte[] buffer, int offset, int count);

    /// <summary>
    /// Stored in a plain field, so it reads 0 until set; subclasses may override both accessors.
    /// </summary>
    public virtual int Timeout
    {
        get
        {
            return this._timeout;
        }

        set
        {
            this._timeout = value;
        }
    }
}
