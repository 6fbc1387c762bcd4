/*
 * Records CAN frames that arrive from VehicleInterface into a file, each as a fixed 19-byte
 * record. StartLogging applies the buffer size, CAN IDs and auto-flush setting to the interface,
 * opens the file and subscribes OnFrameReceived; StopLogging undoes these steps. The settings
 * can't change while logging, so one session keeps one configuration. The stream is shared between
 * the receive handler and StopLogging under syncRoot, and FrameWritten is raised after each record
 * is written.
 */
using EvbeFen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

class FrameLogger : BaseService
{
    /// <summary>
    /// Guards the stream so that a write in progress and StopLogging's dispose never overlap.
    /// </summary>
    private object syncRoot = new object();

    private bool isLogging;

    /// <summary>
    /// The default BufferSize, TxCanId and RxCanId values are handed to VehicleInterface only when
    /// StartLogging runs.
    /// </summary>
    private int bufferSize = 500000;

    private uint txCanId = 2032;

    private uint rxCanId = 2016;

    private bool autoFlush;

    private Stream stream;

    private EventHandler frameWritten;

    public override bool IsReadOnly
    {
        get
        {
            return true;
        }
    }

    public bool IsLogging
    {
        get
        {
            return this.isLogging;
        }
        set
        {
            this.isLogging = value;
        }
    }

    public int BufferSize
    {
        get
        {
            return this.bufferSize;
        }
        set
        {
            // This setter and the TxCanId, RxCanId and AutoFlush setters throw while logging,
            // because the values were already applied to the interface at start.
            if (this.IsLogging)
            {
                throw new InvalidOperationException(StringTable.GetString(33333));
            }
            this.bufferSize = value;
        }
    }

    public uint TxCanId
    {
        get
        {
            return this.txCanId;
        }
        set
        {
            if (this.IsLogging)
            {
                throw new InvalidOperationException(StringTable.GetString(33404));
            }
            this.txCanId = value;
        }
    }

    public uint RxCanId
    {
        get
        {
            return this.rxCanId;
        }
        set
        {
            if (this.IsLogging)
            {
                throw new InvalidOperationException(StringTable.GetString(33430));
            }
            this.rxCanId = value;
        }
    }

    public bool AutoFlush
    {
        get
        {
            return this.autoFlush;
        }
        set
        {
            if (this.IsLogging)
            {
                throw new InvalidOperationException(StringTable.GetString(33509));
            }
            this.autoFlush = value;
        }
    }

    public event EventHandler FrameWritten
    {
        add
        {
            // Lock-free add: if another thread changed the delegate between the read and the
            // CompareExchange, the loop retries with the newer value.
            EventHandler eventHandler = this.frameWritten;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref this.frameWritten, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler eventHandler = this.frameWritten;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref this.frameWritten, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
    }

    public FrameLogger(IEcuSession session, EcuProvider provider)
        : base(session, provider)
    {
    }

    protected override void OnStop()
    {
        try
        {
            // Errors from StopLogging are swallowed so that base.OnStop still runs.
            if (this.IsLogging)
            {
                this.StopLogging();
            }
        }
        catch (Exception)
        {
        }
        base.OnStop();
    }

    public void StartLogging(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(StringTable.GetString(33087), StringTable.GetString(33165));
        }
        if (this.IsLogging)
        {
            throw new InvalidOperationException(StringTable.GetString(33214));
        }
        try
        {
            // Interface setup runs before the file is opened, and IsLogging is set last, so a
            // failure at any step leaves IsLogging false.
            VehicleInterface.Abort();
            VehicleInterface.SelectBank(this.BufferSize);
            VehicleInterface.ConfigureTiming(AutoFlush, TxCanId, RxCanId);
            this.stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            VehicleInterface.PacketReceived += this.OnFrameReceived;
            this.IsLogging = true;
        }
        catch
        {
            // On failure, the partly opened file is released and the interface buffer is cleared
            // before the exception is rethrown.
            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
            if (VehicleInterface.IsBusy)
            {
                VehicleInterface.ClearBuffer();
            }
            throw;
        }
    }

    public void StopLogging()
    {
        if (!this.IsLogging)
        {
            throw new InvalidOperationException(StringTable.GetString(32817));
        }
        // The handler is unsubscribed before the stream is closed; a frame already inside
        // OnFrameReceived then either finishes its write first or finds the stream null.
        this.IsLogging = false;
        VehicleInterface.PacketReceived -= this.OnFrameReceived;
        lock (this.syncRoot)
        {
            this.stream.Dispose();
            this.stream = null;
        }
        VehicleInterface.ClearBuffer();
    }

    private void OnFrameReceived(object sender, PacketHeader frame)
    {
        // The record is built outside the lock to keep the locked section short; a frame with more
        // than 8 payload bytes throws here before anything is written.
        byte[] array = this.BuildRecord(frame);
        lock (this.syncRoot)
        {
            if (this.stream == null)
            {
                return;
            }
            this.stream.Write(array, 0, array.Length);
        }
        // The delegate is copied to a local so that a concurrent remove can't null it between the
        // check and the call.
        EventHandler eventHandler = this.frameWritten;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
    }

    private byte[] BuildRecord(PacketHeader frame)
    {
        // Layout: Id little-endian from byte 0, final flag at byte 5, Offset little-endian from
        // byte 6, payload length at byte 10, payload from byte 11. For example, a 3-byte payload
        // sets byte 10 to 3, fills bytes 11 to 13, and leaves bytes 14 to 18 zero.
        byte[] array = new byte[19];
        EndianBitConverter.CopyBytes(frame.Id, EvbeFen.Endian.Little, array, 0);
        array[5] = (byte)((!frame.IsFinal) ? 0 : 1);
        EndianBitConverter.CopyBytes(frame.Offset, EvbeFen.Endian.Little, array, 6);
        int num = frame.Payload.Length;
        // Eight bytes fills bytes 11 to 18, the end of the record, so any longer payload is
        // rejected.
        if (num > 8)
        {
            throw new Exception(string.Format(StringTable.GetString(32873), num));
        }
        array[10] = (byte)num;
        Array.Copy(frame.Payload, 0, array, 11, num);
        return array;
    }
}
