/*
 * Polls a set of ECU parameter blocks on a background task and reports each sample through events.
 * Start validates the blocks and launches Run, which moves State through Connect (Prepare,
 * CreateReaders, AttachReaders, BuildBatch), Transfer (PollLoop), Finish and back to Init.
 * Parameters are grouped into readers per block; either a single batched reader does all reading,
 * or every reader's requests go into one ChangeBatch and the responses are split back by
 * ReaderSlice offsets. Each pass fills the shared current Measurements, folds them into min/max
 * under valuesLock, and raises DataReceived with cloned arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using EvbeFen.Logging;

/// <summary>
/// Represents a datalogging source
/// </summary>
class LogPoller
{
    private IEcuSession session;
    /// <summary>
    /// Stays null when a batched reader does the reading; PollLoop picks its branch by this null
    /// check.
    /// </summary>
    private ChangeBatch changeBatch;
    private EcuInfo2[] ecuInfos;
    private LogParam[] logParams;
    /// <summary>
    /// currentValues, minValues and maxValues are parallel arrays indexed like logParams, each slot
    /// its own Measurement.
    /// </summary>
    private Measurement[] currentValues;
    private Measurement[] minValues;
    private Measurement[] maxValues;
    /// <summary>
    /// Lets readers write straight into the currentValues entries that PollLoop later copies out.
    /// </summary>
    private Dictionary<LogParam, Measurement> paramValues;
    /// <summary>
    /// Holds at most the three most recent response arrays, oldest first.
    /// </summary>
    private Queue<Response[]> recentReadings = new Queue<Response[]>();
    /// <summary>
    /// Serialises min/max updates between the poll thread and Publish.
    /// </summary>
    private object valuesLock = new object();    
    private Task pollTask;
    /// <summary>
    /// Set by Stop and checked by the loop once per pass; Run also uses it to decide whether an
    /// error is reported or only traced.
    /// </summary>
    private bool stopRequested;
    private Message[] messages;
    private LogReaderBase[][] readers;
    private ReaderSlice[] readerSlices;
    private LogReaderBase batchedReader;
    private LoggingStage state;
    private TimeSpan lastTimestamp;
    /// <summary>
    /// Counts samples since the last rate calculation; UpdateRate recalculates every fifth sample.
    /// </summary>
    private int sampleCounter;
    private ParamBlock[] definitions;
    private int sampleRate;
    private int maxRetries;
    public ParamBlock[] Definitions
    {
        get => definitions;
        // Rejects null and any change while a poll task exists, then rebuilds logParams from the
        // new blocks.
        set
        {
            if (value == null)
            {
                throw new InvalidOperationException(StringTable.GetString(64623));
            }

            if (pollTask != null)
            {
                throw new InvalidOperationException(StringTable.GetString(64678));
            }

            definitions = value;
            logParams = CollectLogParams(definitions);
        }
    }
    public LogParam[] LogParams => logParams;
    public int SampleRate
    {
        get => sampleRate;
        private set
        {
            sampleRate = value;
        }
    }

    public LoggingStage State
    {
        get => state; 
        private set
        {
            // StateChanged fires only on a real change, and during a run it fires on the poll
            // thread.
            if (value != state)
            {
                state = value;
                EventHandler<LoggingStage> handler = StateChanged;
                handler?.Invoke(this, value);
            }
        }
    }

    public int MaxRetries { get => maxRetries; set => maxRetries = value; }
    public IReadOnlyList<Response> RecentReadings
    {
        get
        {
            // Refused while connecting or polling, because PollLoop is changing the queue then.
            if (State == LoggingStage.Connect || State == LoggingStage.Transfer)
            {
                throw new InvalidOperationException(StringTable.GetString(58117));
            }

            // Flattens the queued batches into one list, oldest batch first.
            List<Response> readings = new List<Response>();
            foreach (var batch in recentReadings)
            {
                readings.AddRange(batch);
            }

            return readings;
        }
    }
    public event EventHandler<ChannelConfig> DataReceived;
    public event EventHandler<Exception> ErrorOccurred;
    public event EventHandler<LoggingStage> StateChanged;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="session">The remote source</param>
    public LogPoller(IEcuSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(StringTable.GetString(58364));
        }

        this.session = session;
        // Goes through the property so logParams starts as an empty array rather than null.
        Definitions = new ParamBlock[0];
    }

    /// <summary>
    /// Starts the dataloggig
    /// </summary>
    public void Start()
    {
        // Only one run at a time; after Run ends on its own, pollTask stays set until Stop is
        // called.
        if (pollTask != null)
        {
            throw new Exception(StringTable.GetString(57885));
        }

        if (Definitions.Length == 0)
        {
            throw new InvalidOperationException(StringTable.GetString(57984));
        }

        // Every block needs at least one parameter, or its reader array would be empty.
        foreach (ParamBlock block in Definitions)
        {
            if (block.Parameters.Length == 0)
            {
                throw new InvalidOperationException(StringTable.GetString(58051));
            }
        }

        // Cleared before launch so a flag left over from an earlier Stop does not end the new loop
        // at once.
        stopRequested = false;
        pollTask = Task.Run(Run);
    }

    /// <summary>
    /// Stops the datalogging
    /// </summary>
    public void Stop()
    {
        if (pollTask == null)
        {
            throw new Exception(StringTable.GetString(57635));
        }

        // The loop checks the flag between passes, so Stop blocks until the current pass and Run's
        // cleanup have finished.
        stopRequested = true;
        pollTask.Wait();
        // Clearing the task allows Start and Definitions changes again.
        pollTask = null;
    }

    /// <summary>
    /// Resets the minimum and maximum values to the current values
    /// </summary>
    public void Publish()
    {
        // Before the first run currentValues is still null, so ResetMinMax would throw.
        lock (valuesLock)
        {
            ResetMinMax(true);
        }
    }

    /// <summary>
    /// Runs on the pool thread; any exception from setup or polling is caught so State always
    /// passes through Finish and returns to Init.
    /// </summary>
    private void Run()
    {
        Exception error = null;

        try
        {
            // The setup steps depend on each other in this order: readers need the messages and
            // values from Prepare, and BuildBatch needs attached readers.
            State = LoggingStage.Connect;
            Prepare();
            CreateReaders();
            AttachReaders();
            BuildBatch();
            State = LoggingStage.Transfer;
            PollLoop();
        }
        catch (Exception ex)
        {
            error = ex;
        }

        State = LoggingStage.Finish;
        // Runs even after a failure so a batched reader is reset whenever one was chosen.
        ResetBatchedReader();

        if (error != null)
        {
            // A failure during a requested stop is only traced; otherwise ErrorOccurred receives
            // it.
            if (!stopRequested)
            {
                var handler = ErrorOccurred;
                handler?.Invoke(this, error);
            }
            else
            {
                Trace.TraceWarning(StringTable.GetString(57712) + error.Message);
            }
        }

        State = LoggingStage.Init;
    }
    /// <summary>
    /// Concatenates every block's parameters and sorts them by Name with the invariant culture, so
    /// value arrays are ordered by name, not by block.
    /// </summary>
    private static LogParam[] CollectLogParams(ParamBlock[] blocks)
    {
        List<LogParam> result = new List<LogParam>();

        ParamBlock[] source = blocks;
        for (int i = 0; i < source.Length; ++i)
        {
            ParamBlock block = source[i];
            result.AddRange(block.Parameters);
        }
        result.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCulture));
        return result.ToArray();
    }

    /// <summary>
    /// Allocates fresh value arrays, one Message per block with a handler from CreateHandler, and
    /// an empty reader table, discarding any state from an earlier run.
    /// </summary>
    private void Prepare()
    {
        ecuInfos = new EcuInfo2[Definitions.Length];

        for (int i = 0; i < ecuInfos.Length; ++i)
        {
            ecuInfos[i] = Definitions[i].Header;
        }

        currentValues = new Measurement[logParams.Length];
        minValues = new Measurement[logParams.Length];
        maxValues = new Measurement[logParams.Length];

        for (int i = 0; i < logParams.Length; ++i)
        {
            currentValues[i] = new Measurement();
            minValues[i] = new Measurement();
            maxValues[i] = new Measurement();
        }

        paramValues = new Dictionary<LogParam, Measurement>();
        for (int i = 0; i < logParams.Length; ++i)
        {
            // A parameter that compares equal to one already added makes Add throw, failing the
            // Connect stage.
            paramValues.Add(logParams[i], currentValues[i]);
        }

        messages = new Message[ecuInfos.Length];

        for (int i = 0; i < messages.Length; ++i)
        {
            EcuInfo2 ecuInfo = ecuInfos[i];
            messages[i] = new Message(ecuInfo, CreateHandler(ecuInfo));
        }

        readers = new LogReaderBase[ecuInfos.Length][];

        recentReadings.Clear();
    }
    /// <summary>
    /// Groups each block's parameters by read method: FindReader reuses the first reader of that
    /// block that accepts the method, otherwise LogReaderBase.Create makes one. Readers are never
    /// shared across blocks.
    /// </summary>
    private void CreateReaders()
    {
        for (int i = 0; i < messages.Length; ++i)
        {
            Message message = messages[i];

            var parameters = Definitions[i].Parameters;

            List<LogReaderBase> blockReaders = new List<LogReaderBase>();
            for (int j = 0; j < parameters.Length; ++j)
            {
                var param = parameters[j];

                string readMethod = param.ReadMethod;

                LogReaderBase reader = FindReader(blockReaders, readMethod);
                if (reader == null)
                {
                    reader = LogReaderBase.Create(readMethod, message);
                    blockReaders.Add(reader);
                }

                Measurement value = paramValues[param];

                reader.AddLogParam(param, value);
            }

            readers[i] = blockReaders.ToArray();
        }

        // Batched rules: no batched reader means normal batching; exactly one batched reader that
        // is also the only reader becomes batchedReader; one batched reader alongside others, or
        // two or more batched readers, throws.
        int count = readers.SelectMany(r => r).Where(r => r.IsBatched).Count();
        int total = readers.SelectMany(r => r).Count();
        if (count != 0)
        {
            if (count == 1)
            {
                if (count == total)
                {
                    batchedReader = readers.SelectMany(r => r).First(r => r.IsBatched);
                }
                else
                {
                    throw new Exception(StringTable.GetString(57782));
                }
            }
            else
            {
                throw new Exception(StringTable.GetString(57844));
            }
        }
        else
        {
            batchedReader = null;
        }
    }

    /// <summary>
    /// Matches read methods by ordinal string equality and returns null when no candidate accepts
    /// it.
    /// </summary>
    private LogReaderBase FindReader(IEnumerable<LogReaderBase> candidates, string readMethod)
    {
        foreach (var reader in candidates)
        {
            var methods = reader.AllowedReadMethods;
            for (int i = 0; i < methods.Length; ++i)
            {
                string method = methods[i];
                if (method == readMethod)
                {
                    return reader;
                }
            }
        }

        return null;
    }

    private void AttachReaders()
    {
        for (int i = 0; i < messages.Length; ++i)
        {
            Message message = messages[i];

            ProtocolHandler2 stream = message.Stream;
            // Each block's stream is connected only while its readers attach, and the finally
            // disconnects it even if attaching fails.
            stream.Connect();
            try
            {
                LogReaderBase[] blockReaders = readers[i];
                for (int j = 0; j < blockReaders.Length; ++j)
                {
                    LogReaderBase reader = blockReaders[j];
                    reader.AttachToConnection();
                }
            }
            finally
            {
                stream.Disconnect();
            }
        }

        LogReaderBase batched = batchedReader;
        if (batched == null)
        {
            return;
        }
        // The batched reader receives the session only after all readers are attached.
        batched.HandleCommand(session);
    }

    private void BuildBatch()
    {
        if (batchedReader != null)
        {
            changeBatch = null;
            return;
        }

        // Generation is set from MaxRetries.
        changeBatch = new ChangeBatch(session) { Generation = MaxRetries };

        // Slices record where each reader's requests sit in the combined request list. Example:
        // block 0 readers returning 2 and 3 requests and block 1 returning 1 give slices (0,2),
        // (2,3), (5,1); offsets run on across blocks.
        List<ReaderSlice> slices = new List<ReaderSlice>();
        int offset = 0;
        for (int i = 0; i < ecuInfos.Length; ++i)
        {
            EcuInfo2 ecuInfo = ecuInfos[i];

            LogReaderBase[] blockReaders = readers[i];

            List<Request> requests = new List<Request>();
            for (int j = 0; j < blockReaders.Length; ++j)
            {
                LogReaderBase reader = blockReaders[j];

                Request[] readerRequests = reader.BuildRequests();
                int length = readerRequests.Length;

                ReaderSlice slice = new ReaderSlice();
                slice.sample = reader;
                slice.offset = offset;
                slice.length = length;
                slices.Add(slice);

                offset += length;

                requests.AddRange(readerRequests);
            }

            // A block whose readers produce no requests adds no record, though its zero-length
            // slices remain.
            if (requests.Count != 0)
            {
                AddressRange2 range = ecuInfo.GetAddressRange(ReadContext.Logging);
                AccessOptions options = ecuInfo.GetAccessOptions(ReadContext.Logging);
                ChangeRecord record;
                // Same choice as CreateHandler: an address range is preferred over access options.
                if (range != null)
                {
                    record = new ChangeRecord(ecuInfo.BaseAddress, range, requests.ToArray());
                }
                else if (options != null)
                {
                    record = new ChangeRecord(ecuInfo.GetAccessAddress(ReadContext.Logging), options, requests.ToArray());
                }
                else
                {
                    throw new Exception(StringTable.GetString(57448));
                }

                changeBatch.Entries.Add(record);
            }
        }

        // Fails the run when no block produced any request.
        if (changeBatch.Entries.Count == 0)
        {
            throw new Exception(StringTable.GetString(57550));
        }

        readerSlices = slices.ToArray();
    }

    private void ResetBatchedReader()
    {
        // Reset failures are only traced so Run still reaches Init.
        try
        {
            LogReaderBase batched = batchedReader;
            if (batched == null)
            {
                return;
            }
            batched.Reset(session);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(StringTable.GetString(58886) + ex.Message);
        }
    }

    private void ResetRate()
    {
        SampleRate = 0;
        lastTimestamp = new TimeSpan();
    }
    /// <summary>
    /// Recalculates samples per second every fifth call from the time those five took. Example: 250
    /// ms between updates gives 5000 / 250 = 20. A zero interval keeps the previous rate.
    /// </summary>
    private void UpdateRate(TimeSpan timestamp)
    {
        sampleCounter++;
        if (sampleCounter >= 5)
        {
            TimeSpan elapsed = timestamp - lastTimestamp;
            int milliseconds = (int)elapsed.TotalMilliseconds;
            lastTimestamp = timestamp;
            if (milliseconds != 0)
            {
                SampleRate = 5000 / milliseconds;
            }

            sampleCounter = 0;
        }
    }
    /// <summary>
    /// With reset, both min and max take the current values; otherwise each widens only when the
    /// current Value lies outside it.
    /// </summary>
    private void ResetMinMax(bool reset)
    {
        for (int i = 0; i < currentValues.Length; ++i)
        {
            Measurement current = currentValues[i];

            Measurement min = minValues[i];
            if (reset || current.Value < min.Value)
            {
                min.CopyFrom(current);
            }

            Measurement max = maxValues[i];
            if (reset || current.Value > max.Value)
            {
                max.CopyFrom(current);
            }
        }
    }
    private void ClearSampleRate()
    {
        SampleRate = 0;
    }
    private void PollLoop()
    {
        // Commit happens outside the try, so Rollback runs only once a commit succeeded.
        if (changeBatch != null)
        {
            changeBatch.CommitChanges();
        }

        try
        {
            if (changeBatch != null)
            {
                changeBatch.SaveIndexed();
            }

            ResetRate();

            try
            {
                bool first = true;

                // BuildBatch leaves changeBatch null only when batchedReader is set, so one of the
                // two branches always runs.
                while (!stopRequested)
                {
                    TimeSpan timestamp = TimeSpan.Zero;
                    if (changeBatch != null)
                    {
                        Response[] responses = changeBatch.GetItemsWithDuration(out timestamp);

                        // Dequeues before enqueueing to keep at most three batches.
                        if (recentReadings.Count >= 3)
                        {
                            recentReadings.Dequeue();
                        }

                        recentReadings.Enqueue(responses);

                        for (int i = 0; i < readerSlices.Length; ++i)
                        {
                            ReaderSlice slice = readerSlices[i];
                            // Each reader parses just its own window of the response array,
                            // writing into the shared Measurements.
                            slice.sample.ParseResponses(responses, slice.offset, slice.length);
                        }
                    }
                    else if (batchedReader != null)
                    {
                        batchedReader.GetTimeout(session, out timestamp);
                    }

                    UpdateRate(timestamp);

                    lock (valuesLock)
                    {
                        // The first pass starts min and max at the first sample instead of the
                        // initial Measurement values.
                        ResetMinMax(first);
                    }

                    // Clones give subscribers snapshots that later passes do not change.
                    Measurement[] current = CopyValues(currentValues);
                    Measurement[] min = CopyValues(minValues);
                    Measurement[] max = CopyValues(maxValues);

                    ChannelConfig data = new ChannelConfig(timestamp, current, min, max);
                    // Handlers run on the poll thread; an exception from one ends the loop and
                    // reaches Run's catch.
                    DataReceived?.Invoke(this, data);

                    first = false;
                }
            }
            finally
            {
                // Flush errors are traced rather than thrown so Rollback still runs.
                ClearSampleRate();

                try
                {
                    if (changeBatch != null)
                    {
                        changeBatch.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(StringTable.GetString(58996) + ex.Message);
                }
            }
        }
        finally
        {
            if (changeBatch != null)
            {
                changeBatch.Rollback();
            }
        }
    }

    /// <summary>
    /// Deep-copies each Measurement through Clone.
    /// </summary>
    private Measurement[] CopyValues(Measurement[] values)
    {
        Measurement[] copies = new Measurement[values.Length];
        for (int i = 0; i < values.Length; ++i)
        {
            copies[i] = (Measurement)values[i].Clone();
        }

        return copies;
    }

    /// <summary>
    /// Picks a SlotStore when the block has a logging address range, else a DeviceSession when it
    /// has access options; with neither it throws, naming the block.
    /// </summary>
    private ProtocolHandler2 CreateHandler(EcuInfo2 ecuInfo)
    {
        ProtocolHandler2 handler = null;

        AddressRange2 range = ecuInfo.GetAddressRange(ReadContext.Logging);
        AccessOptions options = ecuInfo.GetAccessOptions(ReadContext.Logging);
        if (range != null)
        {
            handler = new SlotStore(session, ecuInfo.BaseAddress, range);
        }
        else if (options != null)
        {
            handler = new DeviceSession(session, ecuInfo.GetAccessAddress(ReadContext.Logging), options);
        }

        if (handler == null)
        {
            throw new Exception(string.Format(StringTable.GetString(58734), ecuInfo.Name));
        }

        return handler;
    }

    /// <summary>
    /// One reader's window in the combined response array, built in BuildBatch and used in
    /// PollLoop.
    /// </summary>
    private struct ReaderSlice
    {
        public LogReaderBase sample;
        public int offset;
        public int length;
    }
}
