/*
 * Polls ECU channels through a LogPoller and, while a file is open, writes each sample as a row of
 * a table file, then relays it to listeners. The expected order is Start3 to start the poller,
 * Open to create the file and write its header, then Close and Stop3. Samples arrive through
 * OnPollerData and are written by WriteSample under syncRoot, which also guards Close. An error or
 * the size limit sets hasError, which drops all later samples until Start3 runs again. OnStop
 * closes any file and stops the poller, marking it so OnStart restarts it.
 */
global using ReadingsBase = BaseService;
global using LogSessionController = ZReadings;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using EvbeFen.Logging;

#pragma warning disable 1591

internal class ZReadings : ReadingsBase
{
    public const string GpsLatitudeLabel = "GPS Latitude";
    public const string GpsLongitudeLabel = "GPS Longitude";
    public const string GpsAltitudeLabel = "GPS Altitude";

    private LogPoller poller;
    private string filePath;

    private TableWriter writer;
    private int rowsWritten;
    private int rowCounter;

    private bool isRecording;
    private bool hasError;
    private TimeSpan startTime;
    private bool restartOnStart;
    private long rowLimit;
    private bool isOpen;

    private bool isRunning;

    private SampleProvider sampleSource;

    public event EventHandler<ChannelConfig> SampleReceived;
    public event EventHandler<Exception> ErrorOccurred;
    public event EventHandler<bool> RecordingChanged;

    /// <summary>
    /// True while a file is open.
    /// </summary>
    public override bool IsReadOnly { get { return isOpen; } }
    /// <summary>
    /// Forwards to the poller's definitions; Start3 rejects an empty set or any block with no
    /// parameters.
    /// </summary>
    public ParamBlock[] Channels { get { return poller.Definitions; } set { poller.Definitions = value; } }
    public LogParam[] Parameters { get { return poller.LogParams; } }
    /// <summary>
    /// The setter raises RecordingChanged only when the value actually changes, so repeated stages
    /// with the same result raise nothing.
    /// </summary>
    public bool IsRecording { get { return isRecording; } private set { if (value != isRecording) { isRecording = value; RecordingChanged?.Invoke(this, value); } } }
    public long RowLimit { get { return rowLimit; } set { rowLimit = value; } }

    public bool IsRunning { get { return isRunning; } private set { isRunning = value; } }
    public bool IsOpen { get { return isOpen; } private set { isOpen = value; } }

    // The names the dashboard reads these states by, as the other generation's dashboard reads
    // GpsCsvLogger: logging is a file being open, busy is the poller recording, connected is the
    // poller running.
    public bool IsLogging { get { return IsOpen; } }
    public bool IsBusy { get { return IsRecording; } }
    public bool IsConnected { get { return IsRunning; } }
    public bool IsMainThread { get { return Android.OS.Looper.MainLooper.IsCurrentThread; } }
    public ParamBlock[] ParamBlocks { get { return Channels; } set { Channels = value; } }
    public LogParam[] LogParams { get { return Parameters; } }

    /// <summary>
    /// Resets the minimum and maximum values.
    /// </summary>
    public void Reset()
    {
        // Goes through Flush, so it throws when the poller is not running.
        Flush();
    }

    public SampleProvider SampleSource
    {
        get { return sampleSource; }
        set
        {
            // The header's GPS columns are fixed when Open writes it, and WriteSample checks
            // SampleSource for every row, so changing it mid-file would give rows a different
            // width from the header.
            if (isOpen)
            {
                throw new InvalidOperationException();
            }

            sampleSource = value;
        }
    }

    public int SampleCount
    {
        get
        {
            // Reports zero whenever the poller is stopped, whatever the poller's last rate was.
            return isRunning
                ? poller.SampleRate
                : 0;
        }
    }

    /// <summary>
    /// Serializes Close against WriteSample, so the writer is never disposed or nulled while a row
    /// is being written.
    /// </summary>
    private object syncRoot = new object();

    public ZReadings(IEcuSession session, EcuProvider provider)
        : base(session, provider)
    {
        poller = new LogPoller(VehicleInterface);
        // Uses the largest RetryCount among the provider's entries; Enumerable.Max throws if there
        // are no entries.
        poller.MaxRetries = provider.Entries.Max(n => n.RetryCount);

        poller.ErrorOccurred += OnPollerError;
        poller.DataReceived += OnPollerData;
        poller.StateChanged += OnPollerStateChanged;
    }

    protected override void OnStart()
    {
        base.OnStart();

        if (restartOnStart)
        {
            // Cleared before Start3, so if Start3 throws, a later OnStart does not try again.
            restartOnStart = false;

            Start3();
        }
    }

    protected override void OnStop()
    {
        // The file is closed before the poller stops, so no further rows arrive for it.
        if (isOpen)
        {
            Close();
        }

        if (IsRunning)
        {
            Stop3();

            // Set only when the poller was running, so OnStart restarts exactly what OnStop
            // stopped.
            restartOnStart = true;
        }

        base.OnStop();
    }

    /// <summary>
    /// Start the logging machinery.
    /// </summary>
    public void Start3()
    {
        // Throws when the poller is already running.
        if (IsRunning)
        {
            throw new InvalidOperationException("Not connected.");
        }

        if (Channels == null || Channels.Length == 0)
        {
            throw new InvalidOperationException("No parameters selected.");
        }

        foreach (var n in Channels)
        {
            if (n.Parameters.Length == 0)
            {
                throw new InvalidOperationException("At least one selected parameter is not supported by the ECU.");
            }
        }

        // Clears an earlier poller error or size-limit stop so samples are written and relayed
        // again.
        hasError = false;

        poller.Start();

        IsRunning = true;
    }

    public void Stop3()
    {
        if (!IsRunning)
        {
            return;
        }

        poller.Stop();

        IsRunning = false;
    }

    public void Open(string path, Dictionary<string, string> metadata)
    {
        if (IsOpen)
        {
            throw new InvalidOperationException("Already logging.");
        }

        // A file can be opened only while the poller runs, because its header comes from the
        // poller's current parameters.
        if (!IsRunning)
        {
            throw new InvalidOperationException("Not ready for logging.");
        }

        filePath = path;

        // FileMode.Create truncates any existing file at this path.
        var al = File.Open(filePath, FileMode.Create, FileAccess.Write);

        IsOpen = true;
        rowsWritten = 0;

        writer = new TableWriter(al);

        WriteHeader(metadata, Channels);

        // The Sample Index column takes this value and changes only through IncrementRowCounter,
        // so consecutive rows share an index until the caller increments it.
        rowCounter = 0;
    }

    /// <summary>
    /// Close the logging file, and remove it from disk if no data has
    /// been logged.
    /// </summary>
    public void Close()
    {
        if (!isOpen)
        {
            throw new InvalidOperationException("Not logging.");
        }

        lock (syncRoot)
        {
            writer.Dispose();
            writer = null;

            IsOpen = false;

            // A file holding only its header is removed from disk.
            if (rowsWritten == 0)
            {
                File.Delete(filePath);
            }

            filePath = null;
        }
    }

    /// <summary>
    /// Increment the line counter.
    /// </summary>
    public void IncrementRowCounter()
    {
        rowCounter++;
    }

    public void Flush()
    {
        if (!IsRunning)
        {
            throw new InvalidOperationException("Not connected.");
        }

        poller.Publish();
    }

    /// <summary>
    /// Get a dictionary of supplementary information.
    /// </summary>
    public IDictionary<string, string> BuildMetadata(
        IReadOnlyDictionary<EcuInfo2, string> values,
        bool interpolated,
        uint interpolationTotal)
    {
        // DataSource.EcmEntry and TcmEntry are the entries whose values become gpsLat and gpsLng;
        // when either is null or absent from values, its key is left out.
        EcuInfo2 gpsLatParam = DataSource.EcmEntry,
            gpsLngParam = DataSource.TcmEntry;

        string gpsLatValue = null, gpsLngValue = null;

        if (gpsLatParam != null)
        {
            values.TryGetValue(gpsLatParam, out gpsLatValue);
        }

        if (gpsLngParam != null)
        {
            values.TryGetValue(gpsLngParam, out gpsLngValue);
        }

        var metadata = new Dictionary<string, string>
        {
            { "version", DataSource.DisplayName }
        };

        if (gpsLatValue != null)
        {
            metadata.Add("gpsLat", gpsLatValue);
        }

        if (gpsLngValue != null)
        {
            metadata.Add("gpsLng", gpsLngValue);
        }

        /* Is it estimated or raw */
        metadata.Add(
            "interpolated",
            interpolated.ToString());

        // "interpolated" is always present as "True" or "False"; for example, true with a total of
        // 12 adds "interpolationTotalValue" = "12".
        if (interpolated)
        {
            metadata.Add(
                "interpolationTotalValue",
                interpolationTotal.ToString());
        }

        return metadata;
    }

    /// <summary>
    /// Get parameter params as a string, with any header
    /// lines.
    /// </summary>
    /// <returns>Parameter params as a string.</returns>
    public string DescribeChannels()
    {
        var logParameters = Parameters;
        var builder = new StringBuilder();

        builder.AppendLine("log units: human-readable");

        // Write each header with display name
        for (int i = 0; i < logParameters.Length; i++)
        {
            LogParam param = logParameters[i];

            builder.AppendLine(param.Name + " (" + param.DisplayUnitString + ")");
        }

        builder.AppendLine();

        builder.AppendLine("setup parameters");
        // Each recent poller response becomes one line of its id followed by its data bytes in
        // hex.
        foreach (Response response in poller.RecentReadings)
        {
            builder.AppendLine($"{response.Id}: " + ByteUtilities.BytesToHex(response.Data, -1));
        }

        builder.AppendLine();

        return builder.ToString();
    }

    private void OnPollerError(object sender, Exception error)
    {
        System.Diagnostics.Trace.TraceError("[ZDevice] Reading error: " + error.Message);

        // Once set, OnPollerData drops every sample until Start3 clears it.
        hasError = true;

        ErrorOccurred?.Invoke(this, error);
    }

    /// <summary>
    /// Pass a reading from the vehicle to the log file while logging,
    /// then relay it.
    /// </summary>
    private void OnPollerData(object sender, ChannelConfig sample)
    {
        // Errored samples are neither written nor relayed to SampleReceived.
        if (hasError)
        {
            return;
        }

        lock (syncRoot)
        {
            if (isOpen)
            {
                WriteSample(sample);
            }
        }

        // Raised outside the lock, so handlers never run while syncRoot is held.
        SampleReceived?.Invoke(this, sample);
    }

    private void OnPollerStateChanged(object sender, LoggingStage stage)
    {
        // Only the Connect stage counts as recording; every other stage clears IsRecording.
        if (stage == LoggingStage.Connect)
        {
            IsRecording = true;
            return;
        }

        IsRecording = false;
    }

    private void WriteHeader(Dictionary<string, string> metadata, ParamBlock[] channels)
    {
        writer.WriteSettings(metadata);

        // Collect all column names into a list; they form the header row
        // of the log file.
        List<string> list = new List<string>();

        // The column order here (time, index, one column per log parameter, then three GPS
        // columns) must match the order WriteSample fills each row.
        list.Add("Time");
        list.Add("Sample Index");

        LogParam[] logParameters = poller.LogParams;
        int i2 = 0;
        for (; i2 < logParameters.Length; i2++)
        {
            LogParam param = logParameters[i2];
            list.Add(param.CsvHeaderString);
        }

        if (SampleSource != null)
        {
            list.Add("GPS Latitude [deg]");
            list.Add("GPS Longitude [deg]");
            list.Add("GPS Altitude [deg]");
        }

        writer.WriteRow(list, false);
    }

    private void WriteSample(ChannelConfig sample)
    {
        // The first written row fixes the time origin; for example, intervals of 10.5 s and then
        // 12.25 s are written as "0.00" and "1.75".
        if (rowsWritten == 0)
        {
            startTime = sample.Interval;
        }

        TimeSpan time = sample.Interval - startTime;

        bool gpsOutput = SampleSource != null;
        // Two leading columns plus one per primary value, plus three for GPS; four primary values
        // with GPS give nine cells.
        int resultCount = 2 + sample.Primary.Length + (gpsOutput ? 3 : 0);
        var parameters = new string[resultCount];
        int parameterIndex = 0;

        parameters[parameterIndex++] = time.TotalSeconds.ToString(@"N2", CultureInfo.InvariantCulture);
        parameters[parameterIndex++] = rowCounter.ToString();

        int i = 0;

        for (; i < sample.Primary.Length; i++)
        {
            parameters[parameterIndex++] = sample.Primary[i].CsvText;
        }

        if (gpsOutput)
        {
            // The provider is called once per row; a NaN coordinate is written as an empty cell
            // rather than "NaN".
            GeoPoint loc = SampleSource();

            parameters[parameterIndex++] = (!double.IsNaN(loc.Latitude))
                                      ? loc.Latitude.ToString(CultureInfo.InvariantCulture)
                                      : "";
            parameters[parameterIndex++] = (!double.IsNaN(loc.Longitude))
                                      ? loc.Longitude.ToString(CultureInfo.InvariantCulture)
                                      : "";
            parameters[parameterIndex++] = (!double.IsNaN(loc.Altitude))
                                      ? loc.Altitude.ToString(CultureInfo.InvariantCulture)
                                      : "";
        }

        // Rows are counted only after they are written, so Close deletes a file whose writes never
        // completed.
        writer.WriteRow(parameters, false);

        rowsWritten++;

        //-------------------------------------------------------------
        // Check if we have reached the log size limit
        //-------------------------------------------------------------

        if (rowLimit == 0)
        {
            return;
        }

        // The limit is compared with the stream length in bytes, not with rowsWritten, and a limit
        // of zero disables the check. Once it is reached, hasError stops further writes and
        // relays, but the file stays open until Close.
        if (writer.BaseStream.Length < rowLimit)
        {
            return;
        }

        hasError = true;

        ErrorOccurred?.Invoke(this, new Exception("Log file size exceeded."));
    }

    /// <summary>
    /// SampleSource holds a delegate of this type, called once per written row for the current
    /// position.
    /// </summary>
    public delegate GeoPoint SampleProvider();
}
