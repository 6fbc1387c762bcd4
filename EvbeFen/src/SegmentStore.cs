using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Tracks what Begin acquired on the connection (timer, lock) so that Rollback and a failed Begin
/// release only those.
/// </summary>
internal class SegmentStore
{
    private readonly List<Segment2> segments = new List<Segment2>();
    private IEcuConnection connection;
    private bool timerStarted;
    private bool locked;
    private bool isCompleted;
    private int limit;

    public List<Segment2> Segments
    {
        get { return this.segments; }
    }

    public bool IsCompleted
    {
        get { return this.isCompleted; }
        private set { this.isCompleted = value; }
    }

    public int Limit
    {
        get { return this.limit; }
        set { this.limit = value; }
    }

    public SegmentStore(IEcuConnection connection)
    {
        this.connection = connection;
    }

    /// <summary>
    /// All segments carrying a Header must share one Offset, and all carrying a Trailer must share
    /// one. An empty list starts nothing and still marks the store completed.
    /// </summary>
    public void Begin()
    {
        bool hasMinCategory = false;
        int minCategory = 0;
        bool hasMaxCategory = false;
        int maxCategory = 0;

        // Validation runs to the end before anything is acquired, so a mismatch throws with no
        // connection state changed.
        foreach( var entry in this.Segments ) {
            if( entry.Header != null ) {
                if( hasMinCategory && minCategory != entry.Offset ) {
                    throw new System.InvalidOperationException( ResourceText.GetString( 36868 ) );
                }

                minCategory = entry.Offset;
                hasMinCategory = true;
            }

            if( entry.Trailer != null ) {
                if( hasMaxCategory && maxCategory != entry.Offset ) {
                    throw new System.InvalidOperationException( ResourceText.GetString( 37291 ) );
                }

                maxCategory = entry.Offset;
                hasMaxCategory = true;
            }
        }

        try {
            if( hasMinCategory ) {
                this.connection.IsTimerExpired( minCategory );
                // Set as soon as IsTimerExpired returns, so a failing SetChannel still stops the timer.
                this.timerStarted = true;
                // A Limit of zero leaves the channel as it is.
                if( this.Limit != 0 ) {
                    this.connection.SetChannel( this.Limit );
                }
            }

            if( hasMaxCategory ) {
                this.connection.TryLock( maxCategory );
                this.locked = true;
            }
        } catch {
            if( this.timerStarted ) {
                this.connection.StopTimer();
                this.timerStarted = false;
            }

            if( this.locked ) {
                this.connection.Unlock();
                this.locked = false;
            }

            throw;
        }

        this.IsCompleted = true;
    }

    /// <summary>
    /// IsCompleted is cleared first, so it is false even if releasing fails. Release errors are
    /// logged as warnings, not thrown.
    /// </summary>
    public void Rollback()
    {
        this.IsCompleted = false;
        try {
            if( this.timerStarted ) {
                this.connection.StopTimer();
                this.timerStarted = false;
            }

            if( this.locked ) {
                this.connection.Unlock();
                this.locked = false;
            }
        } catch( Exception exception ) {
            Trace.TraceWarning( ResourceText.GetString( 37200 ) + exception.Message );
        }
    }

    /// <summary>
    /// Submit and SubmitFinal send the same profile and differ only in the flag passed to
    /// SetEnabled.
    /// </summary>
    public void Submit()
    {
        this.ApplySegments();
        this.connection.SetEnabled( false );
    }

    public void SubmitFinal()
    {
        this.ApplySegments();
        this.connection.SetEnabled( true );
    }

    public void Reset()
    {
        this.connection.Save();
    }

    public Reply[] GetReplies()
    {
        uint elapsed;
        return ReadReplies( out elapsed );
    }

    public Reply[] GetReplies( out TimeSpan elapsedTime )
    {
        uint elapsed;
        var result = ReadReplies( out elapsed );
        // Values up to Int32.MaxValue convert directly. For example, 1500 becomes 1.5 seconds.
        if( elapsed > (uint)Int32.MaxValue ) {
            TimeSpan maxSpan = new TimeSpan( 0, 0, 0, 0, Int32.MaxValue );
            TimeSpan remainder = new TimeSpan( 0, 0, 0, 0, (int)elapsed - Int32.MaxValue );
            elapsedTime = maxSpan + remainder;
        } else {
            elapsedTime = new TimeSpan( 0, 0, 0, 0, (int)elapsed );
        }

        return result;
    }

    /// <summary>
    /// The status Id is reported as the elapsed time in milliseconds. There is one Reply per chunk,
    /// in the same order.
    /// </summary>
    private Reply[] ReadReplies( out UInt32 elapsed )
    {
        var qlogData = connection.GetStatus();
        var result = new Reply[ qlogData.Chunks.Length ];
        for( int i = 0; i < result.Length; i++ ) {
            result[ i ] = new Reply( qlogData.Chunks[ i ] );
        }

        elapsed = qlogData.TotalLength;
        return result;
    }

    /// <summary>
    /// For each segment, its Header is added, or its Trailer if there is no Header, followed by its
    /// request bytes in order.
    /// </summary>
    private void ApplySegments()
    {
        ByteArrayCollection filter = new ByteArrayCollection();
        foreach( var category in this.Segments ) {
            if( category.Header != null ) {
                TransferOptions s = category.Header;
                filter.Items.Add( s );
            } else if( category.Trailer != null ) {
                AccessOptions s = category.Trailer;
                filter.Items.Add( s );
            }

            Request[] requests = category.Items;
            for( int i = 0; i < requests.Length; i++ ) {
                filter.Items.Add( requests[ i ].ToBytes() );
            }
        }

        try {
            this.connection.ApplyProfile( filter );
        } catch( TransportException ) {
            throw new System.Exception( ResourceText.GetString( 37173 ) );
        }
    }
}
