/*
 * Runs a background thread that either runs queued callbacks or, after 500 ms without a wake
 * signal, calls OnRun as a periodic poll. Enqueue adds callbacks keyed by label, and the wake
 * signal tells the loop to drain them. Poll results set IsActive2, which decides whether queued
 * callbacks run at all. StartWorker must be paired with StopWorker before OnLeft, or OnLeft
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal abstract class QueuedWorker : Activatable
{
    private const int PollIntervalMs = 500;

    private Thread workerThread;
    private bool stopRequested;
    /// <summary>
    /// Auto-reset, so one Set wakes the loop once; every callback queued before the drain finishes
    /// is still handled by that drain.
    /// </summary>
    private readonly AutoResetEvent wakeSignal = new AutoResetEvent(false);
    private readonly List<PendingAction> pendingActions = new List<PendingAction>();

    protected QueuedWorker(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }

    public bool IsActive2 { get; private set; } = true;

    public event EventHandler<bool> ActiveChanged;

    public event EventHandler<string> ErrorRaised;

    protected override void OnLeft()
    {
        if (workerThread != null)
        {
            throw new InvalidOperationException(ResourceText.GetString(27402));
        }
        base.OnLeft();
    }

    protected void StartWorker()
    {
        stopRequested = false;
        workerThread = new Thread(new ThreadStart(RunLoop));
        workerThread.Start();
    }

    protected void StopWorker()
    {
        if (workerThread == null)
        {
            return;
        }
        stopRequested = true;
        wakeSignal.Set();
        workerThread.Join();
        workerThread = null;
    }

    private void RunLoop()
    {
        while (true)
        {
            // The stop flag is checked before the queue, so a pending queue is abandoned once
            // StopWorker signals.
            bool signaled = wakeSignal.WaitOne(PollIntervalMs);
            if (stopRequested)
            {
                return;
            }
            if (signaled)
            {
                ProcessQueue();
            }
            else
            {
                Poll();
            }
        }
    }

    private void ProcessQueue()
    {
        while (true)
        {
            PendingAction item;
            // Items are taken out under the lock but run outside it, so other threads can enqueue
            // while a callback runs.
            lock (pendingActions)
            {
                if (pendingActions.Count == 0)
                {
                    break;
                }
                item = pendingActions[0];
                pendingActions.RemoveAt(0);
            }
            // While inactive, dequeued callbacks are dropped rather than kept.
            if (IsActive2)
            {
                try
                {
                    item.Callback.Invoke();
                }
                catch (ProtocolException ex)
                {
                    RaiseError(ex.Message);
                }
            }
        }
    }

    private void Poll()
    {
        try
        {
            OnRun();
            SetActive(true);
        }
        catch (MissingDataException)
        {
            SetActive(false);
        }
        catch (ProtocolException ex)
        {
            RaiseError(ex.Message);
        }
    }

    protected void Enqueue(Action callback, string label)
    {
        PendingAction item = new PendingAction(callback, label);
        lock (pendingActions)
        {
            // A callback with a label already queued replaces that entry in place, keeping its
            // position. No new signal is needed because the earlier add already signaled.
            for (int i = 0; i < pendingActions.Count; i++)
            {
                if (pendingActions[i].Label == label)
                {
                    pendingActions[i] = item;
                    return;
                }
            }
            pendingActions.Add(item);
            wakeSignal.Set();
        }
    }

    private void SetActive(bool newState)
    {
        if (IsActive2 == newState)
        {
            return;
        }
        IsActive2 = newState;
        // The event fires only on a real change, through Dispatcher.Post, with newState captured
        // for that call.
        Dispatcher.Post(() => ActiveChanged?.Invoke(this, newState));
    }

    protected void RaiseError(string message)
    {
        Dispatcher.Post(() => ErrorRaised?.Invoke(this, message));
    }

    protected virtual void OnRun()
    {
    }

    private struct PendingAction
    {
        public PendingAction(Action callback, string label)
        {
            Callback = callback;
            Label = label;
        }

        public Action Callback { get; }

        public string Label { get; }
    }
}
