/*
 * Runs one worker thread that drains a keyed work queue when signalled and, after 500 ms with no
 * signal, checks the link state instead. Callers add work through EnqueueUnique, which replaces a
 * pending item with the same key rather than adding another. Callbacks run only while the
 * dispatcher is active: a CodeReadException makes it inactive, and a later successful link check
 * makes it active again. State and message events are raised on the main thread through AppHost.
 * Call Stop2 before OnStop runs, because OnStop throws while a worker exists.
 */
using System.Threading;
using System.Collections.Generic;
using System;

internal abstract class BackgroundDispatcher : BaseService {
    private const int PollIntervalMs = 500;

    /// <summary>
    /// Auto-reset, so each wait consumes one signal; set by EnqueueUnique and Stop2.
    /// </summary>
    private readonly AutoResetEvent signal = new AutoResetEvent(initialState: false);

    private readonly List<WorkItem> queue = new List<WorkItem>();

    private Thread worker;

    /// <summary>
    /// Written by Stop2 and read by the worker each time it wakes.
    /// </summary>
    private bool stopRequested;

    private bool isActive = true;

    public bool IsActive2 {
        get {
            return isActive;
        }
        private set {
            isActive = value;
        }
    }

    public event EventHandler<bool> StateChanged;

    public event EventHandler<string> MessageReceived;

    protected BackgroundDispatcher(IEcuSession session, EcuProvider provider)
        : base(session, provider) {
    }

    protected override void OnStop() {
        // A live worker blocks shutdown; Stop2 clears it.
        if (worker != null) {
            throw new InvalidOperationException(StringTable.GetString(39544));
        }

        base.OnStop();
    }

    protected void Start2() {
        stopRequested = false;
        worker = new Thread(Run);
        worker.Start();
    }

    protected void Stop2() {
        if (worker != null) {
            stopRequested = true;
            // Wakes the worker at once instead of after up to 500 ms; Join then blocks until Run
            // returns.
            signal.Set();
            worker.Join();
            worker = null;
        }
    }

    private void Run() {
        while (true) {
            bool flag = signal.WaitOne(PollIntervalMs);
            if (stopRequested) {
                break;
            }

            // A timeout means no new work, so the idle turn rechecks the state.
            if (flag) {
                ProcessQueue();
            } else {
                CheckState();
            }
        }
    }

    private void ProcessQueue() {
        while (true) {
            WorkItem item;
            // The lock covers only taking the head item, so the callback runs without blocking
            // EnqueueUnique.
            lock (queue) {
                if (queue.Count == 0) {
                    break;
                }

                item = queue[0];
                queue.RemoveAt(0);
            }

            // While inactive, dequeued items are dropped, not kept for later.
            if (IsActive2) {
                try {
                    item.Callback();
                } catch (CodeReadException) {
                    SetActive(active: false);
                } catch (SlotFaultException ex) {
                    RaiseMessage(ex.Message);
                }
            }
        }
    }

    private void CheckState() {
        try {
            // If active, go straight to OnBeforeRun; if inactive and CheckLink returns false,
            // return with the state unchanged.
            if (!IsActive2 && !VehicleInterface.CheckLink()) {
                return;
            }

            OnBeforeRun();
            SetActive(active: true);
        } catch (CodeReadException) {
            SetActive(active: false);
        } catch (SlotFaultException ex) {
            RaiseMessage(ex.Message);
        }
    }

    protected void EnqueueUnique(Action callback, string key) {
        WorkItem item = new WorkItem(callback, key);
        lock (queue) {
            for (int i = 0; i < queue.Count; i++) {
                // A duplicate key overwrites the pending callback in its current position; no new
                // signal is needed.
                if (queue[i].Key == key) {
                    queue[i] = item;
                    return;
                }
            }

            queue.Add(item);
            signal.Set();
        }
    }

    private void SetActive(bool active) {
        // Events fire only on an actual change, not on every check.
        if (IsActive2 != active) {
            IsActive2 = active;
            AppHost.RunOnMainThread(new StateEventRaiser {
                Owner = this,
                State = active
            }.Raise);
        }
    }

    protected void RaiseMessage(string message) {
        AppHost.RunOnMainThread(new MessageEventRaiser {
            Owner = this,
            Message = message
        }.Raise);
    }

    protected virtual void OnBeforeRun() {
    }

    private struct WorkItem {
        private readonly Action callback;

        private readonly string key;

        public readonly Action Callback => callback;

        public readonly string Key => key;

        public WorkItem(Action callback, string key) {
            this.callback = callback;
            this.key = key;
        }
    }

    private sealed class StateEventRaiser {
        public BackgroundDispatcher Owner;

        public bool State;

        internal void Raise() {
            // Read on the main thread when Raise runs; nothing happens without subscribers.
            EventHandler<bool> handler = Owner.StateChanged;
            if (handler == null) {
                return;
            }

            handler(Owner, State);
        }
    }

    private sealed class MessageEventRaiser {
        public BackgroundDispatcher Owner;

        public string Message;

        internal void Raise() {
            EventHandler<string> handler = Owner.MessageReceived;
            if (handler == null) {
                return;
            }

            handler(Owner, Message);
        }
    }
}
