/*
 * Records segments delivered by the connection context to a file as fixed 19-byte binary records.
 * StartLogging clears and configures the context, creates the file and subscribes OnDataReceived
 * to DataReceived. Each received segment is then packed by BuildRecord and written under syncRoot,
 * after which RecordWritten is raised. StopLogging unsubscribes, closes the file under the same
 * lock and calls Context.Start. The four settings can only be changed while logging is off.
 */
using System;
using System.IO;
using System.Threading;
using EvbeFen;

internal class DataLogger : Activatable
{
    /// <summary>
    /// Null whenever logging is off; read and replaced only under syncRoot once logging has
    /// started.
    /// </summary>
    private Stream stream;
    private bool isActive;
    private object syncRoot;
    private int bufferSize;
    private uint requestId;
    private uint responseId;
    private bool enableFilter;
    private EventHandler recordWritten;

    public override bool IsFixed => true;

    public bool IsActive5
    {
        get => isActive;
        set => isActive = value;
    }

    /// <summary>
    /// BufferSize, RequestId, ResponseId and EnableFilter are only passed to the context by
    /// StartLogging, so their setters reject changes during a session.
    /// </summary>
    public int BufferSize
    {
        get => bufferSize;
        set
        {
            if (IsActive5)
            {
                throw new InvalidOperationException(ResourceText.GetString(28189));
            }
            bufferSize = value;
        }
    }

    public uint RequestId
    {
        get => requestId;
        set
        {
            if (IsActive5)
            {
                throw new InvalidOperationException(ResourceText.GetString(28659));
            }
            requestId = value;
        }
    }

    public uint ResponseId
    {
        get => responseId;
        set
        {
            if (IsActive5)
            {
                throw new InvalidOperationException(ResourceText.GetString(28617));
            }
            responseId = value;
        }
    }

    public bool EnableFilter
    {
        get => enableFilter;
        set
        {
            if (IsActive5)
            {
                throw new InvalidOperationException(ResourceText.GetString(28591));
            }
            enableFilter = value;
        }
    }

    /// <summary>
    /// Adds and removes without a lock: if another thread swapped the delegate between the read and
    /// CompareExchange, the loop retries with the newer value.
    /// </summary>
    public event EventHandler RecordWritten
    {
        add
        {
            EventHandler size = recordWritten;
            EventHandler obj;
            EventHandler value2;
            do
            {
                obj = size;
                value2 = (EventHandler)Delegate.Combine(obj, value);
                size = Interlocked.CompareExchange(ref recordWritten, value2, obj);
            }
            while ((object)size != obj);
        }
        remove
        {
            EventHandler size = recordWritten;
            EventHandler obj;
            EventHandler value2;
            do
            {
                obj = size;
                value2 = (EventHandler)Delegate.Remove(obj, value);
                size = Interlocked.CompareExchange(ref recordWritten, value2, obj);
            }
            while ((object)size != obj);
        }
    }

    public DataLogger(IEcuConnection connection, EcuProfile profile)
        : base(connection, profile)
    {
        // Defaults apply until the properties are set before StartLogging.
        syncRoot = new object();
        bufferSize = 500000;
        requestId = 2032u;
        responseId = 2016u;
    }

    /// <summary>
    /// Ends an active session before leaving; a failure while stopping is discarded so base.OnLeft
    /// still runs.
    /// </summary>
    protected override void OnLeft()
    {
        try
        {
            if (IsActive5)
            {
                StopLogging();
            }
        }
        catch (Exception)
        {
        }
        base.OnLeft();
    }

    public void StartLogging(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(ResourceText.GetString(28549), ResourceText.GetString(28499));
        }
        if (IsActive5)
        {
            throw new InvalidOperationException(ResourceText.GetString(28480));
        }
        try
        {
            Context.ClearBuffers();
            Context.CheckStatus(BufferSize);
            Context.TrySetRange(EnableFilter, RequestId, ResponseId);
            // FileMode.Create overwrites any existing file at path.
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            Context.DataReceived += OnDataReceived;
            IsActive5 = true;
        }
        catch
        {
            // Undoes partial setup, then rethrows the original exception unchanged.
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            if (Context.IsBusy)
            {
                Context.Start();
            }
            throw;
        }
    }

    public void StopLogging()
    {
        if (!IsActive5)
        {
            throw new InvalidOperationException(ResourceText.GetString(28466));
        }
        // Clearing the flag and unsubscribing first stops new writes; the lock below waits for any
        // write already in progress before the stream is disposed.
        IsActive5 = false;
        Context.DataReceived -= OnDataReceived;
        object obj = syncRoot;
        bool flag = false;
        try
        {
            Monitor.Enter(obj, ref flag);
            stream.Dispose();
            stream = null;
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(obj);
            }
        }
        Context.Start();
    }

    private void OnDataReceived(object sender, Segment segment)
    {
        byte[] array = BuildRecord(segment);
        object obj = syncRoot;
        bool flag = false;
        try
        {
            Monitor.Enter(obj, ref flag);
            // A handler already running when StopLogging disposed the stream finds null here and
            // drops its segment without raising RecordWritten.
            if (stream == null)
            {
                return;
            }
            stream.Write(array, 0, array.Length);
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(obj);
            }
        }
        // Raised outside the lock with null event args, from a local copy so a concurrent remove
        // cannot null it between check and call.
        EventHandler eventHandler = recordWritten;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
    }

    private byte[] BuildRecord(Segment segment)
    {
        int num = 0;
        // Layout: bytes 0-3 segment id big-endian, byte 4 zero, byte 5 complete flag, bytes 6-9
        // offset little-endian, byte 10 payload length, bytes 11-18 payload.
        byte[] array = new byte[19];
        EndianConverter.WriteUInt32Alt((uint)segment.SegmentId, Endian.Big, array, 0);
        array[5] = (byte)(segment.IsComplete ? 1 : 0);
        EndianConverter.WriteUInt32Alt(segment.Offset, Endian.Little, array, 6);
        num = segment.Payload.Length;
        // At most 8 payload bytes fit at 11-18; a 3-byte payload fills 11-13 and leaves 14-18
        // zero, so every record stays 19 bytes.
        if (num > 8)
        {
            throw new Exception(string.Format(ResourceText.GetString(28448), num));
        }
        array[10] = (byte)num;
        Array.Copy(segment.Payload, 0, array, 11, num);
        return array;
    }
}
