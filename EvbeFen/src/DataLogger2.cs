/*
 * Runs a background acquisition loop that reads the parameters of a set of log messages over an
 * ECU connection and publishes each sample together with running minimum and maximum values.
 * Setting Channels flattens every message's parameters into one name-sorted array. Start runs Run
 * on a worker task, which creates one session per message header, groups parameters into log
 * sources by read method, and then either batches their requests into a segment store or uses a
 * single real-time source. Acquire loops until Stop sets the stop flag and waits, filling shared
 * Reading objects, updating rate and extremes under syncRoot, and raising SampleReceived with
 * cloned arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using EvbeFen.Logging;

internal class DataLogger2
{
    /// <summary>
    /// The setter rejects null and refuses to change the channel list while a worker task exists,
    /// then rebuilds LogParams so both properties stay in step.
    /// </summary>
    public LogMessage[] Channels
    {
        get { return channels; }
        set
        {
            if (value == null)
            {
                throw new InvalidOperationException(ResourceText.GetString(39424));
            }
            if (task != null)
            {
                throw new InvalidOperationException(ResourceText.GetString(39927));
            }
            channels = value;
            logParams = CollectParams(channels);
        }
    }

    public LogParam[] LogParams
    {
        get { return logParams; }
    }

    /// <summary>
    /// Set only by the rate code on the worker thread and cleared to zero when acquisition ends.
    /// </summary>
    public int SampleInterval
    {
        get { return sampleInterval; }
        private set { sampleInterval = value; }
    }

    /// <summary>
    /// StateChanged fires only on an actual change and, during a run, on the worker thread rather
    /// than the caller's.
    /// </summary>
    public Priority State
    {
        get { return state; }
        private set
        {
            if (state == value)
            {
                return;
            }
            state = value;
            stateChanged?.Invoke(this, value);
        }
    }

    /// <summary>
    /// Copied into the segment store's Limit when a run builds its segments, so a change takes
    /// effect at the next Start.
    /// </summary>
    public int Timeout
    {
        get { return timeout; }
        set { timeout = value; }
    }

    /// <summary>
    /// Handlers are added and removed without a lock: the loop swaps in the combined delegate only
    /// if the field still holds the value just read, and retries when another thread changed it in
    /// between.
    /// </summary>
    public event EventHandler<TimingProfile> SampleReceived
    {
        add
        {
            EventHandler<TimingProfile> expected;
            var actual = sampleReceived;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref sampleReceived,
                    (EventHandler<TimingProfile>)Delegate.Combine(expected, value),
                    expected);
            } while (actual != expected);
        }
        remove
        {
            EventHandler<TimingProfile> expected;
            var actual = sampleReceived;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref sampleReceived,
                    (EventHandler<TimingProfile>)Delegate.Remove(expected, value),
                    expected);
            } while (actual != expected);
        }
    }

    /// <summary>
    /// Uses the same compare-and-swap retry loop as SampleReceived.
    /// </summary>
    public event EventHandler<Exception> ErrorOccurred
    {
        add
        {
            EventHandler<Exception> expected;
            var actual = errorOccurred;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref errorOccurred,
                    (EventHandler<Exception>)Delegate.Combine(expected, value),
                    expected);
            } while (actual != expected);
        }
        remove
        {
            EventHandler<Exception> expected;
            var actual = errorOccurred;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref errorOccurred,
                    (EventHandler<Exception>)Delegate.Remove(expected, value),
                    expected);
            } while (actual != expected);
        }
    }

    /// <summary>
    /// Uses the same compare-and-swap retry loop as SampleReceived.
    /// </summary>
    public event EventHandler<Priority> StateChanged
    {
        add
        {
            EventHandler<Priority> expected;
            var actual = stateChanged;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref stateChanged,
                    (EventHandler<Priority>)Delegate.Combine(expected, value),
                    expected);
            } while (actual != expected);
        }
        remove
        {
            EventHandler<Priority> expected;
            var actual = stateChanged;
            do
            {
                expected = actual;

                actual = System.Threading.Interlocked.CompareExchange(
                    ref stateChanged,
                    (EventHandler<Priority>)Delegate.Remove(expected, value),
                    expected);
            } while (actual != expected);
        }
    }

    public DataLogger2(IEcuConnection connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(39884));
        }

        this.connection = connection;

        // Assigning through the setter also sets LogParams to an empty array, so it is never null
        // after construction.
        Channels = [];
    }

    /// <summary>
    /// Start requires no running task, at least one message, and at least one parameter in every
    /// message. The stop flag is cleared before the task starts so that a flag left over from an
    /// earlier Stop cannot end the new loop at once.
    /// </summary>
    public void Start()
    {
        if (task != null)
        {
            throw new Exception(ResourceText.GetString(39873));
        }

        if (Channels.Length == 0)
        {
            throw new InvalidOperationException(ResourceText.GetString(39852));
        }

        foreach (var channel in Channels)
        {
            if (channel.Parameters.Length == 0)
            {
                throw new InvalidOperationException(ResourceText.GetString(39817));
            }
        }

        stopRequested = false;

        task = Task.Run(Run);
    }

    /// <summary>
    /// Wait blocks the caller until Run has returned, including its cleanup, and clearing task lets
    /// Start and the Channels setter be used again.
    /// </summary>
    public void Stop()
    {
        if (task == null)
        {
            throw new Exception(ResourceText.GetString(39786));
        }

        stopRequested = true;

        task.Wait();

        task = null;
    }

    /// <summary>
    /// Makes the minimum and maximum equal to the current readings. It takes the same lock as the
    /// acquisition loop and works on the arrays that InitializeBuffers creates, so it has data only
    /// after a run has begun.
    /// </summary>
    public void Update()
    {
        lock (syncRoot)
        {
            UpdateExtremes(true);
        }
    }

    /// <summary>
    /// State goes Normal while setting up, High while acquiring, Critical during cleanup and Low at
    /// the end. Any exception is held until cleanup and then sent to ErrorOccurred, unless Stop had
    /// been requested, in which case it is only traced as a warning.
    /// </summary>
    private void Run()
    {
        Exception lostErr = null;

        try
        {
            State = Priority.Normal;

            InitializeBuffers();
            BuildSources();

            UnsubscribeAll();

            BuildSegments();

            State = Priority.High;

            Acquire();
        }
        catch (Exception err)
        {
            lostErr = err;
        }
        finally
        {
            State = Priority.Critical;

            Cleanup();

            if (lostErr != null)
            {
                if (stopRequested != true)
                {
                    // The handler is read into a local so that a concurrent unsubscribe cannot
                    // null it between the check and the call.
                    var err2 = errorOccurred;

                    err2?.Invoke(this, lostErr);
                }
                else
                {
                    Trace.TraceWarning(ResourceText.GetString(39753) + lostErr.Message);
                }
            }

            State = Priority.Low;
        }
    }

    /// <summary>
    /// Example: messages holding "Rpm" and "Boost" give ["Boost", "Rpm"]. A parameter found in two
    /// messages appears twice, and if the two entries are equal as dictionary keys, readingMap.Add
    /// in InitializeBuffers throws.
    /// </summary>
    private static LogParam[] CollectParams(LogMessage[] messages)
    {
        var list = new List<LogParam>();

        foreach (var plot in messages)
        {
            list.AddRange(plot.Parameters);
        }

        list.Sort((first, second) => string.Compare(first.Name, second.Name, StringComparison.InvariantCulture));

        return list.ToArray();
    }

    /// <summary>
    /// Index i of the current, minimum and maximum arrays always belongs to logParams[i].
    /// readingMap hands sources the current Reading objects, so parsing writes straight into
    /// currentReadings. sessions[index] is paired with Channels[index], and sources gets one row
    /// per message for BuildSources to fill.
    /// </summary>
    private void InitializeBuffers()
    {
        var messages = Channels;
        var items = new List<EcuDefinition>();

        foreach (var message in messages)
        {
            items.Add(message.Header);
        }

        definitions = items.ToArray();

        currentReadings = new Reading[logParams.Length];
        minimumReadings = new Reading[logParams.Length];
        maximumReadings = new Reading[logParams.Length];

        readingMap = new Dictionary<LogParam, Reading>();

        for (var i = 0; i < logParams.Length; i++)
        {
            currentReadings[i] = new Reading();
            maximumReadings[i] = new Reading();
            minimumReadings[i] = new Reading();
            readingMap.Add(logParams[i], currentReadings[i]);
        }

        sessions = new Session[definitions.Length];

        for (var index = 0; index < sessions.Length; index++)
        {
            var definition = definitions[index];

            sessions[index] = new Session(definition, CreateSession(definition));
        }

        sources = new LogSource[definitions.Length][];
    }

    /// <summary>
    /// Within one message, parameters sharing a read method share one LogSource; read methods A, B,
    /// A give two sources, the first holding two values.
    /// </summary>
    private void BuildSources()
    {
        for (var index = 0; index < sessions.Length; index++)
        {
            var session = sessions[index];

            var message = Channels[index];
            var parameters = message.Parameters;

            var list = new List<LogSource>();

            foreach (var parameter in parameters)
            {
                var reading = readingMap[parameter];

                var readMethod = parameter.ReadMethod;

                var source = FindSource(list, readMethod);

                if (source == null)
                {
                    source = LogSource.Create(readMethod, session);

                    list.Add(source);
                }

                source.AddValue(parameter, reading);
            }

            sources[index] = [.. list];
        }

        var realTime = from row in sources from source in row where source.IsRealTime select source;

        var realTimeCount = realTime.Count();

        var total = sources.SelectMany(row => row).Count();

        // With no real-time source, the segment store path is used. A single real-time source is
        // allowed only when it is the only source of any kind, and more than one always fails.
        if (realTimeCount == 0)
        {
            realTimeSource = null;
        }
        else if (realTimeCount == 1)
        {
            if (realTimeCount != total)
            {
                throw new Exception(ResourceText.GetString(39715));
            }

            realTimeSource = realTime.First();
        }
        else
        {
            throw new Exception(ResourceText.GetString(39154));
        }
    }

    /// <summary>
    /// Returns the first candidate whose lookup names contain an exact, case-sensitive match for
    /// the read method, or null if there is none.
    /// </summary>
    private LogSource FindSource(IEnumerable<LogSource> candidates, string readMethod)
    {
        foreach (var candidate in candidates)
        {
            var names = candidate.LookupNames;

            for (var i = 0; i < names.Length; i++)
            {
                if (names[i] != readMethod)
                {
                    continue;
                }

                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Each session's buffer is connected only while its row of sources unsubscribes, and the
    /// finally block disconnects it even if an unsubscribe throws.
    /// </summary>
    private void UnsubscribeAll()
    {
        for (var index = 0; index < definitions.Length; index++)
        {
            var transport = sessions[index].Buffer;

            transport.Connect();

            try
            {
                var row = sources[index];
                foreach (var source in row)
                {
                    source.Unsubscribe();
                }
            }
            finally
            {
                transport.Disconnect();
            }
        }
    }

    /// <summary>
    /// Offsets run across all messages, so every PendingRead names its own slice of the single
    /// reply array. Example: sources producing 3, 2 and 4 requests get offsets 0, 3 and 5.
    /// </summary>
    private void BuildSegments()
    {
        var realTime = realTimeSource;

        if (realTime != null)
        {
            segmentStore = null;

            return;
        }

        segmentStore = new SegmentStore(connection)
        {
            Limit = Timeout
        };

        var reads = new List<PendingRead>();

        var offset = 0;

        for (var i = 0; i < definitions.Length; i++)
        {
            var definition = definitions[i];

            var items = new List<Request>();

            var row = sources[i];

            var hasRequests = false;

            foreach (var source in row)
            {
                var requests = source.BuildRequests();

                items.AddRange(requests);

                // Once any source in the row yields a request, the flag stays true.
                hasRequests = hasRequests == true ? true : requests.Length != 0;

                // Store the block.
                reads.Add(new PendingRead
                {
                    Request = source,
                    Offset = offset,
                    Length = requests.Length
                });

                offset += requests.Length;
            }

            // A message with no requests gets no segment, but its zero-length reads stay in the
            // list.
            if (hasRequests == false)
            {
                continue;
            }

            Segment2 segment;

            // A memory layout takes precedence over connection settings, and a header with neither
            // stops the run.
            if (definition.MemoryLayout != null)
            {
                segment = new Segment2(definition.MaxBufferSize, definition.MemoryLayout, [.. items]);
            }
            else if (definition.ConnectionSettings != null)
            {
                segment = new Segment2(definition.BaudRate, definition.ConnectionSettings, [.. items]);
            }
            else
            {
                throw new Exception(ResourceText.GetString(39116));
            }

            segmentStore.Segments.Add(segment);
        }

        // A store with no segments would have nothing to poll, so the run fails here instead.
        if (segmentStore.Segments.Count == 0)
        {
            throw new Exception(ResourceText.GetString(39066));
        }

        pendingReads = [.. reads];
    }

    private void Cleanup()
    {
    }

    private void ResetRate()
    {
        SampleInterval = 0;

        lastTimestamp = TimeSpan.Zero;
    }

    /// <summary>
    /// Every fifth call measures the time since the previous measurement and turns it into samples
    /// per second: five samples over 250 ms give 5000 / 250 = 20. The first measurement counts from
    /// the zero timestamp set by ResetRate, and an interval under 1 ms is skipped to avoid dividing
    /// by zero.
    /// </summary>
    private void UpdateRate(TimeSpan timestamp)
    {
        sampleCount += 1;

        if (sampleCount < 5)
        {
            return;
        }

        sampleCount = 0;

        var diff = timestamp - lastTimestamp;

        lastTimestamp = timestamp;

        var milliseconds = (int)diff.TotalMilliseconds;
        if (milliseconds == 0)
        {
            return;
        }

        SampleInterval = 5000 / milliseconds;
    }

    /// <summary>
    /// With reset set, both extremes copy the current reading; otherwise each moves only when the
    /// current Value passes it. Callers hold syncRoot.
    /// </summary>
    private void UpdateExtremes(bool reset)
    {
        for (var i = 0; i < currentReadings.Length; i++)
        {
            var reading = currentReadings[i];

            var maximum = maximumReadings[i];
            var minimum = minimumReadings[i];

            if (reset || reading.Value < minimum.Value)
                minimum.CopyFrom(reading);

            if (reset || reading.Value > maximum.Value)
                maximum.CopyFrom(reading);
        }
    }

    private void ClearRate()
    {
        SampleInterval = 0;
    }

    /// <summary>
    /// Acquisition either polls the segment store, parsing each pending read's slice of the replies
    /// into its source, or asks the real-time source for the next timestamp. The inner finally
    /// resets the store and stops the real-time source in separate try blocks, so a failure in one
    /// still lets the other run. The outer finally always rolls the store back.
    /// </summary>
    private void Acquire()
    {
        var store = segmentStore;

        if (store != null)
        {
            segmentStore.Begin();
        }

        try
        {
            if (segmentStore != null)
            {
                segmentStore.SubmitFinal();
            }
            else if (realTimeSource != null)
            {
                realTimeSource.Start(connection);
            }

            ResetRate();

            try
            {
                var first = true;
                // first is true only on the opening pass, so the extremes start from the first
                // sample instead of from defaults.
                for (; stopRequested != true; first = false)
                {
                    TimeSpan timestamp = TimeSpan.Zero;

                    if (segmentStore != null)
                    {
                        Reply[] replies = segmentStore.GetReplies(out timestamp);

                        foreach (var pendingRead in pendingReads)
                        {
                            var source = pendingRead.Request;

                            source.ParseResponse(replies, pendingRead.Offset, pendingRead.Length);
                        }
                    }
                    else
                    {
                        if (realTimeSource != null)
                        {
                            realTimeSource.GetDelay(connection, out timestamp);
                        }
                    }

                    UpdateRate(timestamp);

                    lock (syncRoot)
                    {
                        UpdateExtremes(first);
                    }

                    // Copy
                    Reading[] cur, lo, hi;

                    // Handlers receive copies, so the next iteration's parsing cannot change a
                    // profile they are still using.
                    cur = CloneReadings(currentReadings);
                    lo = CloneReadings(minimumReadings);
                    hi = CloneReadings(maximumReadings);

                    var profile = new TimingProfile(timestamp, cur, lo, hi);

                    var handler = sampleReceived;
                    handler?.Invoke(this, profile);
                }
            }
            finally
            {
                ClearRate();

                try
                {
                    if (segmentStore != null)
                    {
                        segmentStore.Reset();
                    }
                }
                catch (Exception err)
                {
                    Trace.TraceWarning(ResourceText.GetString(39013) + err.Message);
                }

                try
                {
                    if (realTimeSource != null)
                    {
                        realTimeSource.Stop(connection);
                    }
                }
                catch (Exception err)
                {
                    Trace.TraceWarning(ResourceText.GetString(38986) + err.Message);
                }
            }
        }
        finally
        {
            if (segmentStore != null)
            {
                segmentStore.Rollback();
            }
        }
    }

    /// <summary>
    /// Each element is cloned on its own, so the returned array shares no Reading objects with the
    /// input.
    /// </summary>
    private Reading[] CloneReadings(Reading[] readings)
    {
        var copies = new Reading[readings.Length];

        for (var i = 0; i < readings.Length; i++)
        {
            copies[i] = (Reading)readings[i].Clone();
        }

        return copies;
    }

    /// <summary>
    /// A memory layout yields a ChannelTransport and connection settings yield an EcuSession; a
    /// header with neither throws with its ShortName in the message.
    /// </summary>
    private ProtocolSession CreateSession(EcuDefinition definition)
    {
        ProtocolSession session = null;

        var memoryLayout = definition.MemoryLayout;
        if (memoryLayout != null)
        {
            session = new ChannelTransport(connection, definition.MaxBufferSize, definition.MemoryLayout);
        }

        var connectionSettings = definition.ConnectionSettings;
        if (connectionSettings != null)
        {
            session = new EcuSession(connection, definition.BaudRate, definition.ConnectionSettings);
        }

        if (session == null)
        {
            throw new Exception(string.Format(ResourceText.GetString(38947), definition.ShortName));
        }

        return session;
    }

    /// <summary>
    /// Set by BuildSources; when not null, segment building is skipped and this source drives the
    /// loop.
    /// </summary>
    private LogSource realTimeSource;

    /// <summary>
    /// Null on the real-time path, which is why Acquire checks it before each store call.
    /// </summary>
    private SegmentStore segmentStore;

    private Priority state;

    private EcuDefinition[] definitions;

    private LogMessage[] channels;

    private LogParam[] logParams;

    private Reading[] currentReadings;

    private Reading[] minimumReadings;

    private Reading[] maximumReadings;

    /// <summary>
    /// Maps each parameter to its entry in currentReadings, not to a copy.
    /// </summary>
    private Dictionary<LogParam, Reading> readingMap;

    private Task task;

    /// <summary>
    /// Guards the extremes shared between the worker loop and Update.
    /// </summary>
    private object syncRoot = new object();

    /// <summary>
    /// Written by Start and Stop and checked once per loop iteration.
    /// </summary>
    private bool stopRequested;

    private Session[] sessions;

    /// <summary>
    /// One row per message, in the same order as sessions and definitions.
    /// </summary>
    private LogSource[][] sources;

    private PendingRead[] pendingReads;

    private IEcuConnection connection;

    private TimeSpan lastTimestamp;

    private int sampleCount;

    private int sampleInterval;

    private int timeout;

    private EventHandler<TimingProfile> sampleReceived;

    private EventHandler<Exception> errorOccurred;

    private EventHandler<Priority> stateChanged;

    /// <summary>
    /// Locates one source's requests in the reply array: Length entries starting at Offset.
    /// </summary>
    struct PendingRead
    {
        public LogSource Request;

        public int Offset;

        public int Length;
    }
}
