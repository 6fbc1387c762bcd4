global using ChangeRecord = Segment2;

using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// SegmentStore on an IEcuSession: the logging batch the interface runs by itself. Entries are
/// checked and the interface's timer and lock taken by CommitChanges, handed over and started by
/// SaveIndexed, read back by GetItemsWithDuration, and released by Rollback. The session members
/// are the ones SecureChannel serves the connection's batch calls under.
/// </summary>
internal class ChangeBatch
{
    private readonly IEcuSession session;
    private bool timerStarted;
    private bool locked;

    public ChangeBatch(IEcuSession session)
    {
        this.session = session;
    }

    public List<ChangeRecord> Entries { get; } = new List<ChangeRecord>();

    public bool IsCompleted { get; private set; }

    /// <summary>
    /// The channel set when the timer is taken; zero leaves it as it is.
    /// </summary>
    public int Generation { get; set; }

    public void CommitChanges()
    {
        bool hasTimer = false, hasLock = false;
        int timer = 0, lockId = 0;
        foreach (var entry in Entries)
        {
            if (entry.Header != null)
            {
                if (hasTimer && timer != entry.Offset)
                    throw new InvalidOperationException("All address-range entries must use one address");
                timer = entry.Offset;
                hasTimer = true;
            }

            if (entry.Trailer != null)
            {
                if (hasLock && lockId != entry.Offset)
                    throw new InvalidOperationException("All access entries must use one address");
                lockId = entry.Offset;
                hasLock = true;
            }
        }

        try
        {
            if (hasTimer)
            {
                session.IsSupported(timer);
                // Set before the channel, so a failing SetBaudRate still stops the timer.
                timerStarted = true;
                if (Generation != 0)
                    session.SetBaudRate(Generation);
            }

            if (hasLock)
            {
                session.RequestStep(lockId, default);
                locked = true;
            }
        }
        catch
        {
            Rollback();
            throw;
        }

        IsCompleted = true;
    }

    public void Rollback()
    {
        IsCompleted = false;
        try
        {
            if (timerStarted)
            {
                session.Identify();
                timerStarted = false;
            }

            if (locked)
            {
                session.Erase();
                locked = false;
            }
        }
        catch (Exception exception)
        {
            Trace.TraceWarning("Releasing the logging batch failed: " + exception.Message);
        }
    }

    public void SaveIndexed()
    {
        var config = new ByteArrayCollection();
        foreach (var entry in Entries)
        {
            if (entry.Header != null)
                config.Items.Add(entry.Header);
            else if (entry.Trailer != null)
                config.Items.Add(entry.Trailer);

            foreach (var request in entry.Items)
                config.Items.Add(request.ToBytes());
        }

        session.ApplyConfig(config);
        session.SetDebug(true);
    }

    public void Flush()
    {
        session.Dump();
    }

    /// <summary>
    /// One response per request of the batch, and the interface's time of the sample.
    /// </summary>
    public Response[] GetItemsWithDuration(out TimeSpan duration)
    {
        FrameData data = session.GetReadStatus();
        var responses = new Response[data.Chunks.Length];
        for (int i = 0; i < responses.Length; i++)
            responses[i] = new Response(data.Chunks[i]);
        duration = TimeSpan.FromMilliseconds(data.TotalLength);
        return responses;
    }
}
