/*
 * Tracks one open entry from a ChannelBase store: its name, SecureChannel handle, connection mode
 * and translated path, plus a dirty flag. LoadEntry opens a named entry, or the only entry when
 * the name is null. LoadAll opens the first entry whose mode is the enum's default value. Both
 * first raise Changed, and a subscriber can veto the open by leaving Proceed false. CloseHandle
 * releases the handle and clears the name, and the public async methods pass their arguments into
 * state machine structs and return the builder's task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

partial class ConnectFileService
{
    private readonly ChannelBase store;
    /// <summary>
    /// May be null; LoadEntry then throws for Downloading or Finished entries, because it cannot
    /// produce a path for them.
    /// </summary>
    private readonly IStringTranslator loader;
    private string currentName;
    private SecureChannel currentHandle;
    /// <summary>
    /// Only LoadEntry assigns this; LoadAll and CloseHandle leave it as it was.
    /// </summary>
    private ConnectFileService.ConnectionMode connectionMode;
    /// <summary>
    /// Stays null unless the entry's mode is Downloading or Finished.
    /// </summary>
    private string currentPath;
    private bool dirty;
    public bool IsDirty
    {
        get
        {
            return dirty;
        }
        set
        {
            dirty = value;
        }
    }
    private EventHandler<PromptEventArgs> changed;
    public event EventHandler<PromptEventArgs> Changed
    {
        // Lock-free subscribe: it retries CompareExchange until no other thread has replaced the
        // delegate between the read and the write, so no concurrent add or remove is lost.
        add
        {
            EventHandler<PromptEventArgs> eventHandler = this.changed;
            EventHandler<PromptEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<PromptEventArgs> value2 = (EventHandler<PromptEventArgs>)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<PromptEventArgs>>(ref this.changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<PromptEventArgs> eventHandler = this.changed;
            EventHandler<PromptEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<PromptEventArgs> value2 = (EventHandler<PromptEventArgs>)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<PromptEventArgs>>(ref this.changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
    }
    private readonly LansavexDownloadClient signalGate = new LansavexDownloadClient();
    private readonly RemoteFileDownloader loadGate = new RemoteFileDownloader();
    /// <summary>
    /// The translator is optional; only the channel is checked for null.
    /// </summary>
    public ConnectFileService(ChannelBase channel, IStringTranslator translator)
    {
        ChannelBase channelBase = channel;
        if (channelBase == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(32394));
        }
        this.store = channelBase;
        this.loader = translator;
    }

    public ConnectFileService(ChannelBase channel) : this(channel, null)
    {
    }

    /// <summary>
    /// State -1 marks the machine as not yet started, and Start runs it synchronously up to its
    /// first await. The log handler is stored in the field named Token.
    /// </summary>
    public Task<bool> TryRefreshAsync(LogMessageHandler log, CancellationToken cancellationToken)
    {
        ConnectFileService.ConnectStateMachine connectStateMachine = default(ConnectFileService.ConnectStateMachine);
        connectStateMachine.Owner = this;
        connectStateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        connectStateMachine.Token = log;
        connectStateMachine.CancellationToken = cancellationToken;
        connectStateMachine.State = -1;
        connectStateMachine.Builder.Start<ConnectFileService.ConnectStateMachine>(ref connectStateMachine);
        return connectStateMachine.Builder.Task;
    }

    public Task<bool> TryOpenAsync(string fileName, LogMessageHandler log, CancellationToken cancellationToken)
    {
        ConnectFileService.DownloadStateMachine downloadStateMachine = default(ConnectFileService.DownloadStateMachine);
        downloadStateMachine.Owner = this;
        downloadStateMachine.FileName = fileName;
        downloadStateMachine.Cancellation = cancellationToken;
        downloadStateMachine.Handler = log;
        downloadStateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        downloadStateMachine.State = -1;
        downloadStateMachine.Builder.Start<ConnectFileService.DownloadStateMachine>(ref downloadStateMachine);
        return downloadStateMachine.Builder.Task;
    }

    /// <summary>
    /// Built the same way as the public methods, but with the non-generic builder because no result
    /// is returned.
    /// </summary>
    private Task DeleteAsync(string path)
    {
        ConnectFileService.BackgroundRunStateMachine backgroundRunStateMachine = default(ConnectFileService.BackgroundRunStateMachine);
        backgroundRunStateMachine.Owner = this;
        backgroundRunStateMachine.Path = path;
        backgroundRunStateMachine.State = -1;
        backgroundRunStateMachine.Builder = AsyncTaskMethodBuilder.Create();
        backgroundRunStateMachine.Builder.Start<ConnectFileService.BackgroundRunStateMachine>(ref backgroundRunStateMachine);
        return backgroundRunStateMachine.Builder.Task;
    }

    private void LoadEntry(string name)
    {
        // A null name resolves only when the store holds exactly one entry. Zero or several
        // entries throw different messages. The recursive call passes a non-null name, so it
        // recurses at most once.
        if (name == null)
        {
            string[] names = this.store.GetNames();
            if (names.Length == 0)
            {
                throw new Exception(ResourceText.GetString(32335));
            }
            if (names.Length != 1)
            {
                throw new Exception(ResourceText.GetString(32317));
            }
            this.LoadEntry(names[0]);
            return;
        }
        ConnectFileService.ConnectionMode mode = this.GetConnectionMode(name);
        string path = null;
        // Only these two modes need a translated path; other modes keep path null.
        if (ConnectFileService.ConnectionMode.Downloading == mode || ConnectFileService.ConnectionMode.Finished == mode)
        {
            IStringTranslator stringTranslator = this.loader;
            if (stringTranslator != null)
            {
                path = stringTranslator.Translate(name);
            }
            if (path == null)
            {
                throw new Exception(ResourceText.GetString(32381));
            }
        }
        // The event is raised before Open, so a veto throws while the previous entry's fields are
        // still intact. The fields are assigned only after Initialize returns, so a failure there
        // also leaves them unchanged.
        this.RaiseChanged(name);
        SecureChannel secureChannel = this.store.Open(name);
        secureChannel.Initialize();
        this.currentName = name;
        this.currentHandle = secureChannel;
        this.connectionMode = mode;
        this.currentPath = path;
    }

    private void LoadAll()
    {
        string[] names = this.store.GetNames();
        for (int num = 0; num < names.Length; num++)
        {
            string text = names[num];
            // Entries whose mode is anything other than the default enum value are skipped. If no
            // entry qualifies, including when the store is empty, the loop ends and the exception
            // below is thrown.
            if (this.GetConnectionMode(text) != default(ConnectFileService.ConnectionMode))
            {
                continue;
            }
            this.RaiseChanged(text);
            SecureChannel secureChannel = this.store.Open(text);
            secureChannel.Initialize();
            // Unlike LoadEntry, this does not touch connectionMode or currentPath, so they keep
            // earlier values.
            this.currentHandle = secureChannel;
            this.currentName = text;
            return;
        }
        throw new Exception(ResourceText.GetString(32289));
    }

    private void CloseHandle()
    {
        // Requires an open handle; after the first call currentHandle is null, so calling again
        // without a load fails here.
        this.currentHandle.StartSession();
        this.currentHandle = null;
        this.store.urknokprnila();
        this.currentName = null;
    }

    private void RaiseChanged(string name)
    {
        // One args object is shared by all handlers, so any handler can change Proceed. With no
        // subscribers, the outcome depends on Proceed's initial value.
        PromptEventArgs promptEventArgs = new PromptEventArgs(name);
        // Copied to a local so that an unsubscribe on another thread between the null check and
        // the call cannot leave a null delegate to invoke.
        EventHandler<PromptEventArgs> eventHandler = this.changed;
        if (eventHandler != null)
        {
            eventHandler(this, promptEventArgs);
        }
        if (!promptEventArgs.Proceed)
        {
            throw new UnauthorizedAccessException(ResourceText.GetString(32764));
        }
    }
}
