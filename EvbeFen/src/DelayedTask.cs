/*
 * Runs a callback on the Android main looper after a delay, and optionally runs it again after
 * each run. The constructor posts a wrapped CallbackHandler at once, so a task is live as soon as
 * a factory returns it. CallbackHandler calls the callback and then either reposts the same
 * runnable or clears the handler and callback. Cancel clears the same two fields.
 */
using System;
using Android.OS;
using Java.Lang;

internal class DelayedTask
{
    /// <summary>
    /// Wraps a managed Action as a Java IRunnable so that Handler can post it.
    /// </summary>
    private class RunnableAction : Java.Lang.Object, IRunnable, IDisposable
    {
        private readonly Action mAction;

        public RunnableAction(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            mAction = action;
        }

        public void Run()
        {
            mAction();
        }
    }

    private TimeSpan mInterval;
    private Action<DelayedTask> mCallback;
    private bool mRepeat;

    private RunnableAction mTimerObject;
    private Handler mHandler;

    private DelayedTask(TimeSpan interval, Action<DelayedTask> callback, bool repeat)
    {
        mInterval = interval;

        if (callback == null)
            throw new ArgumentNullException("callback");
        mCallback = callback;

        mRepeat = repeat;

        mTimerObject = new RunnableAction(CallbackHandler);
        mHandler = new Handler(Looper.MainLooper);
        // The cast truncates fractional milliseconds, so 2.7 ms is posted as 2 ms.
        mHandler.PostDelayed(mTimerObject, (long)mInterval.TotalMilliseconds);
    }

    public void Cancel()
    {
        if (mHandler == null)
            return;

        mHandler.RemoveCallbacks(mTimerObject);
        mCallback = null;
        mHandler = null;
    }

    private void CallbackHandler()
    {
        mCallback(this);

        // A null handler here means the callback called Cancel on this task, so the runnable is
        // not posted again.
        if (mHandler == null)
            return;

        if (mRepeat)
            mHandler.PostDelayed(mTimerObject, (long)mInterval.TotalMilliseconds);
        else
        {
            // make sure to release resources once the timer is exhausted
            mHandler = null;
            mCallback = null;
        }
    }

    public static DelayedTask CreateOnce(TimeSpan interval, Action<DelayedTask> callback)
    {
        return new DelayedTask(interval, callback, true);
    }

    public static DelayedTask CreateRepeating(TimeSpan dueTime, Action<DelayedTask> callback)
    {
        return new DelayedTask(dueTime, callback, false);
    }
}
