/*
 * Keeps event messages in a queue mirrored to a JSON file and sends them, oldest first, from one
 * background thread. Enqueue stamps each built message, numbers it and appends it under syncRoot,
 * then saves the file and signals itemAvailable. Run sends the head through EventQueueClient, and
 * removes it and saves only after a successful send; on failure it retries the same message a
 * minute later. The constructor reloads saved messages, Start must be called before Enqueue, and
 * Stop ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

internal class FileBackedQueue
{
    private readonly string source;
    private readonly string tag;
    private int sequenceNumber;
    private readonly string storageFilePath;
    private readonly object syncRoot = new object();
    private readonly EventQueueClient apiClient = new EventQueueClient();
    private readonly JsonSerializerSettings serializerSettings;
    private readonly ManualResetEvent itemAvailable = new ManualResetEvent(false);
    private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);
    private Queue<EventMessage> queue = new Queue<EventMessage>();
    private Thread workerThread;
    private bool stopRequested;

    public FileBackedQueue(string contextualData, string tag, string storageFilePath)
    {
        source = contextualData ?? throw new ArgumentNullException("ContextualData");
        this.tag = tag ?? throw new ArgumentNullException("Tag");
        this.storageFilePath = storageFilePath ?? throw new ArgumentNullException("StorageFilePath");
        // Shared by uploads and the storage file: property names are camelCase, and null
        // properties are left out.
        serializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new DefaultContractResolver()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            NullValueHandling = NullValueHandling.Ignore
        };
        // Restores messages left unsent in the file, so they are sent once Start runs.
        Load();
    }

    public void Start()
    {
        if (workerThread != null)
        {
            throw new InvalidOperationException("TheUploadGauntlet is already running the background thread.");
        }

        stopRequested = false;
        // A stopSignal left set by an earlier Stop would make every wait in Run return at once.
        stopSignal.Reset();
        workerThread = new Thread(Run);
        workerThread.Start();
    }

    public void Stop()
    {
        if (workerThread == null)
        {
            throw new InvalidOperationException("TheUploadGauntlet is not running the background thread.");
        }

        stopRequested = true;
        // Wakes Run from its idle or retry wait; Join then waits for any send in progress to
        // finish.
        stopSignal.Set();
        workerThread.Join();
        workerThread = null;
    }

    public void Enqueue(EventBuilder builder)
    {
        if (builder == null)
        {
            throw new ArgumentNullException(StringTable.GetString(13393));
        }

        if (workerThread == null)
        {
            throw new InvalidOperationException("TheUploadGauntlet is not running the background thread.");
        }

        var message = builder.Build();
        message.SourceVersion = tag;
        message.Date = new DateTime?(DateTime.Now);
        message.Source = source;
        message.Token = Guid.NewGuid().ToString();
        // Numbering, queuing and saving share one lock, so concurrent callers get distinct numbers
        // in queue order and the file matches the queue; after a load whose highest number is 7,
        // the next message gets 8.
        lock (syncRoot)
        {
            ++sequenceNumber;
            message.SequenceNumber = new int?(sequenceNumber);
            queue.Enqueue(message);
            Save();
        }

        itemAvailable.Set();
    }

    private void Run()
    {
        WaitHandle[] waitHandleArray = new WaitHandle[2]
        {
            stopSignal,
            itemAvailable
        };

        while (!stopRequested)
        {
            // Reset before peeking, so an Enqueue that lands after the peek leaves the event set
            // and the next WaitAny returns at once instead of missing it.
            itemAvailable.Reset();
            EventMessage message;
            lock (syncRoot)
            {
                queue.TryPeek(out message);
            }

            if (message != null)
            {
                bool flag;
                try
                {
                    string serializedObject = JsonConvert.SerializeObject((object)message, serializerSettings);
                    // Blocks the worker until the send finishes; any failure, including a faulted
                    // task, lands in the catch.
                    apiClient.GetResourceAsync(serializedObject, default(CancellationToken)).Wait();
                    flag = true;
                }
                catch (Exception)
                {
                    flag = false;
                }

                if (flag)
                {
                    lock (syncRoot)
                    {
                        // Only Run removes items and Enqueue adds only at the tail, so the head is
                        // still the message just sent.
                        queue.Dequeue();
                        Save();
                    }
                }
                else
                {
                    // The message stays at the head and is retried after 60 seconds unless Stop is
                    // signalled first; later messages wait behind it.
                    stopSignal.WaitOne(60000);
                }
            }
            else
            {
                WaitHandle.WaitAny(waitHandleArray);
            }
        }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(storageFilePath))
            {
                return;
            }

            var storageFileData = JsonConvert.DeserializeObject<StorageFileData>(File.ReadAllText(storageFilePath));
            // A file that deserializes to null or has a Version other than 0 is ignored, which
            // leaves the queue empty.
            if (storageFileData == null || storageFileData.Version != 0)
            {
                return;
            }

            var loadedQueue = new Queue<EventMessage>(storageFileData.Events);
            lock (syncRoot)
            {
                queue = loadedQueue;
                // Numbering goes on after the highest number already queued.
                sequenceNumber = loadedQueue.Max(message => message?.SequenceNumber) ?? 0;
            }
        }
        catch (Exception ex)
        {
            // Any read, parse or load failure is only traced; the queue stays as constructed.
            Trace.TraceError("Could not load upload upload gauntlet storage file.\n" + ex.Message);
        }
    }

    private void Save()
    {
        try
        {
            EventMessage[] array;
            lock (syncRoot)
            {
                // The copy is taken under the lock, so a concurrent Enqueue or Dequeue cannot
                // change the queue while it is read.
                array = queue.ToArray();
            }

            var obj = new StorageFileData(array);
            var contents = JsonConvert.SerializeObject((object)obj, serializerSettings);
            File.WriteAllText(storageFilePath, contents);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Could not save upload upload gauntlet storage file.\n" + ex.Message);
        }
    }

    private class StorageFileData
    {
        public int Version
        {
            get;
        }

        public EventMessage[] Events
        {
            get;
        }

        public StorageFileData(EventMessage[] events)
        {
            Version = 0;
            Events = events;
        }
    }

    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ComputeOffset(int code)
    {
        switch (code)
        {
            case 21: return -11;
            case 22: return -9;
            case 25: return 0;
            // Every code other than 21, 22 and 25 gets -1.
            default: return -1;
        }
    }
}
