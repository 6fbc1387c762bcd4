/*
 * Records samples from a DataLogger2 into a CSV file, with optional GPS columns. StartRecording
 * checks the channels and starts the logger. OpenLogFile, which needs a running logger, creates
 * the file and writes the metadata and header. After that, each sample the logger raises is
 * written as a row under syncRoot. A logger error or the size limit sets writeHalted, which drops
 * later samples until StartRecording runs again. OnLeft closes the file and stops the logger, and
 * OnEntered restarts recording if OnLeft stopped it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using EvbeFen.Logging;

/// <summary>
/// Writes the samples of a data logger to a CSV file, optionally with GPS position columns.
/// </summary>
internal class GpsCsvLogger : Activatable
{
	#region Constants

	public const string LatitudeColumn = "GPS Latitude";
	public const string LongitudeColumn = "GPS Longitude";
	public const string AltitudeColumn = "GPS Altitude";

	#endregion

	#region Fields

	private DataLogger2 dataLogger;
	private string filePath;
	private CsvWriter writer;
	/// <summary>
	/// Rows written since the file was opened; zero tells WriteSample to take startOffset and tells
	/// CloseFile to delete the file.
	/// </summary>
	private int rowCount;
	/// <summary>
	/// Written as the second column of every row; reset by OpenLogFile and raised by
	/// IncrementEventCount.
	/// </summary>
	private int eventCount;
	private bool isRecording;
	/// <summary>
	/// Set by OnLeft only if the logger was running, so that OnEntered starts recording again.
	/// </summary>
	private bool resumeOnEnter;
	/// <summary>
	/// Guards writer between the sample handler and CloseFile.
	/// </summary>
	private readonly object syncRoot = new object();
	/// <summary>
	/// Interval of the first row in the file, so the time column starts at zero.
	/// </summary>
	private TimeSpan startOffset;
	/// <summary>
	/// Cleared only by StartRecording; while set, OnSampleLogged neither writes nor raises
	/// SampleLogged.
	/// </summary>
	private bool writeHalted;
	private long maxRows;
	private bool isRunning;
	private bool isOpen;
	private GpsPositionProvider gpsSource;

	#endregion

	#region Events

	/// <summary>
	/// Raised after a sample has been received from the data logger.
	/// </summary>
	public event EventHandler<TimingProfile> SampleLogged;

	/// <summary>
	/// Raised when logging fails or the file size limit has been reached.
	/// </summary>
	public event EventHandler<Exception> ErrorOccurred;

	/// <summary>
	/// Raised when the recording state changes.
	/// </summary>
	public event EventHandler<bool> RecordingChanged;

	#endregion

	/// <summary>
	/// Creates the data logger on the connection and takes its samples, errors and state changes.
	/// </summary>
	public GpsCsvLogger(IEcuConnection connection, EcuProfile profile)
		: base(connection, profile)
	{
		dataLogger = new DataLogger2(connection);

		dataLogger.SampleReceived += OnSampleLogged;
		dataLogger.ErrorOccurred += OnLoggerError;
		dataLogger.StateChanged += OnPriorityChanged;
	}

	#region Properties

	public override bool IsFixed
	{
		// Reports true while a log file is open.
		get { return IsOpen; }
	}

	public LogMessage[] Channels
	{
		get { return dataLogger.Channels; }
		set { dataLogger.Channels = value; }
	}

	public LogParam[] LogParams
	{
		get { return dataLogger.LogParams; }
	}

	public bool IsRecording
	{
		get { return isRecording; }
		private set
		{
			// Raises RecordingChanged only when the value actually changes.
			if (value == isRecording)
				return;

			isRecording = value;
			RecordingChanged?.Invoke(this, value);
		}
	}

	/// <summary>
	/// The file length at which writing stops; zero for no limit.
	/// </summary>
	public long MaxRows
	{
		get { return maxRows; }
		set { maxRows = value; }
	}

	public bool IsRunning
	{
		get { return isRunning; }
		private set { isRunning = value; }
	}

	public bool IsOpen
	{
		get { return isOpen; }
		private set { isOpen = value; }
	}

	public GpsPositionProvider GpsSource
	{
		get { return gpsSource; }
		set
		{
			// The header and the width of each row depend on GpsSource, so it can't change while a
			// file is open.
			if (IsOpen)
				throw new InvalidOperationException();

			gpsSource = value;
		}
	}

	public int QueuedCount
	{
		get
		{
			if (IsRunning)
				return dataLogger.SampleInterval;

			return 0;
		}
	}

	#endregion

	#region Methods

	protected override void OnEntered()
	{
		base.OnEntered();

		if (resumeOnEnter)
		{
			resumeOnEnter = false;
			StartRecording();
		}
	}

	protected override void OnLeft()
	{
		// The file is closed before the logger stops.
		if (IsOpen)
			CloseFile();

		if (IsRunning)
		{
			StopRecording();
			resumeOnEnter = true;
		}

		base.OnLeft();
	}

	public void StartRecording()
	{
		if (IsRunning)
			throw new InvalidOperationException(ResourceText.GetString(26597));

		if (Channels == null || Channels.Length == 0)
			throw new InvalidOperationException(ResourceText.GetString(26561));

		foreach (LogMessage channel in Channels)
		{
			if (channel.Parameters.Length == 0)
				throw new InvalidOperationException(ResourceText.GetString(26538));
		}

		// Clears the halt, so recording restarted after an error or the size limit writes rows
		// again.
		writeHalted = false;
		dataLogger.Start();
		IsRunning = true;
	}

	public void StopRecording()
	{
		if (!IsRunning)
			return;

		dataLogger.Stop();
		IsRunning = false;
	}

	public void OpenLogFile(string path, Dictionary<string, string> metadata)
	{
		if (IsOpen)
			throw new InvalidOperationException(ResourceText.GetString(26511));

		if (!IsRunning)
			throw new InvalidOperationException(ResourceText.GetString(26487));

		filePath = path;
		// FileMode.Create overwrites any existing file at the path.
		FileStream stream = File.Open(filePath, FileMode.Create, FileAccess.Write);
		writer = new CsvWriter(stream);
		rowCount = 0;
		eventCount = 0;
		// The header uses the running logger's LogParams, which is why a running logger is
		// required.
		WriteHeader(metadata, Channels);
		// Set only after the header is written; OnSampleLogged checks this flag, so rows follow
		// the header.
		IsOpen = true;
	}

	public void CloseFile()
	{
		if (!IsOpen)
			throw new InvalidOperationException(ResourceText.GetString(26463));

		lock (syncRoot)
		{
			// Inside the lock, so a sample being written finishes before the writer is disposed.
			IsOpen = false;
			writer.Dispose();
			writer = null;

			// A file holding only metadata and header is deleted.
			if (rowCount == 0)
				File.Delete(filePath);

			filePath = null;
		}
	}

	public void IncrementEventCount()
	{
		eventCount++;
	}

	public void FlushQueue()
	{
		if (!IsRunning)
			throw new InvalidOperationException(ResourceText.GetString(26435));

		dataLogger.Update();
	}

	private void OnLoggerError(object sender, Exception error)
	{
		string message = ResourceText.GetString(26411) + error.Message;
		Trace.TraceError(message);
		writeHalted = true;

		ErrorOccurred?.Invoke(this, error);
	}

	private void OnSampleLogged(object sender, TimingProfile sample)
	{
		// Halted samples are dropped without raising SampleLogged.
		if (writeHalted)
			return;

		lock (syncRoot)
		{
			if (IsOpen)
				WriteSample(sample);
		}

		// Raised whether or not a file is open.
		SampleLogged?.Invoke(this, sample);
	}

	private void OnPriorityChanged(object sender, Priority priority)
	{
		// Recording counts as active only at Priority.Normal.
		IsRecording = priority == Priority.Normal;
	}

	private void WriteHeader(Dictionary<string, string> metadata, LogMessage[] channels)
	{
		writer.WriteMetadata(metadata);

		// Columns are two fixed ones, one per LogParam, then three for GPS; WriteSample fills rows
		// in the same order.
		List<string> columns = new List<string>();
		columns.Add(ResourceText.GetString(26395));
		columns.Add(ResourceText.GetString(26386));

		LogParam[] logParams = dataLogger.LogParams;
		for (int i = 0; i < logParams.Length; i++)
		{
			LogParam param = logParams[i];
			columns.Add(param.CsvHeaderString);
		}

		if (GpsSource != null)
		{
			columns.Add(ResourceText.GetString(26381));
			columns.Add(ResourceText.GetString(25848));
			columns.Add(ResourceText.GetString(25846));
		}

		writer.WriteRow(columns, false);
	}

	private void WriteSample(TimingProfile sample)
	{
		// For example, if the first interval is 12.5 s, a later one of 13.0 s is written as 0.5.
		if (rowCount == 0)
			startOffset = sample.Interval;

		TimeSpan elapsed = sample.Interval - startOffset;
		bool hasGps = GpsSource != null;
		// For example, 4 table values with GPS give 2 + 4 + 3 = 9 cells.
		string[] values = new string[2 + sample.FirstTable.Length + (hasGps ? 3 : 0)];
		int index = 0;

		values[index++] = elapsed.TotalSeconds.ToString(ResourceText.GetString(25829), CultureInfo.InvariantCulture);
		values[index++] = eventCount.ToString();

		for (int i = 0; i < sample.FirstTable.Length; i++)
			values[index++] = sample.FirstTable[i].FormattedValue;

		if (hasGps)
		{
			// The position is read once for each row, at the moment it is written.
			GeoCoordinate position = GpsSource();
			values[index++] = FormatCoordinate(position.Latitude);
			values[index++] = FormatCoordinate(position.Longitude);
			values[index++] = FormatCoordinate(position.Altitude);
		}

		writer.WriteRow(values, false);
		rowCount++;

		// Checked after the write, so the row that crosses the limit stays in the file; a MaxRows
		// of zero disables the check.
		if (MaxRows != 0L && writer.BaseStream.Length >= MaxRows)
		{
			writeHalted = true;
			ErrorOccurred?.Invoke(this, new Exception(ResourceText.GetString(25822)));
		}
	}

	private static string FormatCoordinate(double value)
	{
		// NaN coordinates are written as resource text instead of a number.
		if (double.IsNaN(value))
			return ResourceText.GetString(25830);

		return value.ToString(CultureInfo.InvariantCulture);
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Supplies the current GPS position.
	/// </summary>
	public delegate GeoCoordinate GpsPositionProvider();

	#endregion
}
