/*
 * Queues telemetry events, rewrites the whole queue to a JSON file after every change, and sends
 * the events one at a time on a background thread. The constructor reloads events left in the
 * file, Start launches the worker, Record enqueues an event and wakes the worker, and Stop ends
 * it. Record may only be called after Start. An event leaves the queue and the file only after its
 * send succeeds, so a failed event is retried from the head of the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using EvbeFen.Telemetry.Internal;

// Event Storage, using JSON as storage format

class TelemetryPipeline
{
	private readonly string _version;

	private readonly string _source;

	private readonly string _storageFile;

	/// <summary>
	/// Guards _events and _sequenceNumber, which both Record callers and the worker thread use.
	/// </summary>
	private readonly object _syncRoot = new object();

	private readonly JsonSerializerSettings _serializerSettings;

	/// <summary>
	/// Record sets this to wake the worker when it is waiting on an empty queue.
	/// </summary>
	private readonly ManualResetEvent _newEventSignal = new ManualResetEvent(initialState: false);

	private readonly ManualResetEvent _stopSignal = new ManualResetEvent(initialState: false);

	private readonly TrackingClient _trackingClient = new TrackingClient();

	/// <summary>
	/// Highest number assigned so far, restored from the file so numbering continues after a
	/// restart.
	/// </summary>
	private int _sequenceNumber;

	private Queue<RawEvent> _events = new Queue<RawEvent>();

	private Thread _thread;

	private bool _stopRequested;

	public TelemetryPipeline(string version, string source, string storageFile)
	{
		if (version == null)
		{
			throw new ArgumentNullException("version");
		}

		_version = version;

		if (source == null)
		{
			throw new ArgumentNullException("source");
		}

		_source = source;

		if (storageFile == null)
		{
			throw new ArgumentNullException("storageFile");
		}

		_storageFile = storageFile;

		_serializerSettings = new JsonSerializerSettings
		{
			ContractResolver = new DefaultContractResolver()
			{
				NamingStrategy = new CamelCaseNamingStrategy()
			},
			NullValueHandling = NullValueHandling.Ignore
		};

		LoadEvents();
	}

	public void Start()
	{
		if (_thread != null)
		{
			throw new InvalidOperationException("StorageManager.StartProcessingEvents can not be called twice");
		}
		// Clearing the stop state lets a stopped pipeline be started again.
		_stopRequested = false;
		_stopSignal.Reset();
		_thread = new Thread(ProcessEvents);
		_thread.Start();
	}

	public void Stop()
	{
		if (_thread == null)
		{
			throw new InvalidOperationException("StorageManager.StopProcessingEvents can not be called without StorageManager.StartProcessingEvents");
		}
		_stopRequested = true;
		_stopSignal.Set();
		_thread.Join();
		_thread = null;
	}

	public void Record(RawEventSource eventSource)
	{
		if (eventSource == null)
		{
			throw new ArgumentNullException("download");
		}
		if (_thread == null)
		{
			throw new InvalidOperationException("StorageManager.StartProcessingEvents must be called before StorageManager.Add");
		}

		var evtRaw = eventSource.CreateEvent();
		evtRaw.Date = DateTime.Now;
		evtRaw.SourceVersion = _source;
		evtRaw.Token = Guid.NewGuid().ToString();
		evtRaw.Source = _version;

		lock (_syncRoot)
		{
			_events.Enqueue(evtRaw);
			// The pre-increment makes numbering start at one, so with no stored events the first
			// event gets 1.
			evtRaw.SequenceNumber = ++_sequenceNumber;
			SaveEvents();
		}

		_newEventSignal.Set();
	}

	private void ProcessEvents()
	{
		WaitHandle[] handles = { _stopSignal, _newEventSignal };

		while (!_stopRequested)
		{
			// Reset before peeking, so an event recorded after the peek sets the signal again and
			// WaitAny returns at once.
			_newEventSignal.Reset();

			RawEvent evtRaw;
			lock (_syncRoot)
			{
				// Peeks instead of dequeuing, so the event stays stored until its send succeeds.
				_events.TryPeek(out evtRaw);
			}
			if (evtRaw == null)
			{
				WaitHandle.WaitAny(handles);
				continue;
			}
			bool success;
			try
			{
				var body = JsonConvert.SerializeObject(evtRaw, _serializerSettings);
				// Blocks until the send finishes; any exception, including one from serialization,
				// leaves the event queued.
				_trackingClient.SendTrackingAsync(body, CancellationToken.None).Wait();
				success = true;
			}
			catch (System.Exception)
			{
				success = false;
			}

			if (success)
			{
				lock (_syncRoot)
				{
					_events.Dequeue();

					SaveEvents();
				}
			}
			else
			{
				// Pauses 60 seconds before retrying the same event, or returns early when Stop
				// sets the stop signal.
				_stopSignal.WaitOne(60000);
			}
		}
	}

	private void LoadEvents()
	{
		try
		{
			if (!File.Exists(_storageFile))
			{
				return;
			}
			var obj = JsonConvert.DeserializeObject<StorageFileData>(File.ReadAllText(_storageFile));
			if (obj == null)
			{
				return;
			}
			// A file with any other format version is ignored, and the pipeline starts with an
			// empty queue.
			if (obj.Version != 0)
			{
				return;
			}
			var events = new Queue<RawEvent>(obj.Events);
			// Example: stored numbers 3, 7 and 5 give 7, so the next Record assigns 8; null
			// entries are skipped.
			int lastNumber = 0;
			foreach (var e in events)
			{
				if (e != null && e.SequenceNumber > lastNumber)
				{
					lastNumber = (int)e.SequenceNumber;
				}
			}
			lock (_syncRoot)
			{
				_events = events;
				_sequenceNumber = lastNumber;
			}
		}
		catch (System.Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Failed to load telemetry from storage. Error:" + ex.Message);
		}
	}

	private void SaveEvents()
	{
		try
		{
			RawEvent[] events;
			// The lock is re-entrant, so calls from Record, which already holds it, do not
			// deadlock.
			lock (_syncRoot)
			{
				events = _events.ToArray();
			}
			var body = JsonConvert.SerializeObject(new StorageFileData(events), _serializerSettings);
			// The file always holds the complete queue of unsent events.
			File.WriteAllText(_storageFile, body);
		}
		catch (System.Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Failed to save telemetry to storage. Error:" + ex.Message);
		}
	}

	private class StorageFileData
	{
		public RawEvent[] Events { get; }

		public int Version { get; }

		public StorageFileData(RawEvent[] events)
		{
			Version = StorageFileData.CurrentVersion;

			Events = events;
		}

		private const int CurrentVersion = 0;
	}
}
