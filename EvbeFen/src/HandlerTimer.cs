/*
 * Runs a callback on the Android main thread after a delay, once or repeatedly, via a Handler on
 * the main Looper. Construction posts the first tick at once, and the static factories pick the
 * repeat mode. A non-null handler marks the timer live; Cancel and a final tick clear it.
 */
using System;
using Android.OS;

internal class HandlerTimer
{
    TimeSpan interval;
    Action<HandlerTimer> tick;
    bool repeat;
    ActionRunnable timerCallback;
    Handler handler;

    HandlerTimer(TimeSpan interval, Action<HandlerTimer> tick, bool repeat)
    {
        this.interval = interval;
        if (tick == null) throw new ArgumentNullException(nameof(tick));
        this.tick = tick;
        this.repeat = repeat;
        timerCallback = new ActionRunnable(OnTick);
        handler = new Handler(Looper.MainLooper);
        handler.PostDelayed(timerCallback, (long)interval.TotalMilliseconds);
    }

    public void Cancel()
    {
        // A null handler means the timer was already cancelled or finished, so repeated Cancel
        // calls do nothing.
        if (handler == null) return;
        handler.RemoveCallbacks(timerCallback);
        handler = null;
        tick = null;
    }

    void OnTick() {
        tick(this);
        // This is checked after tick runs, so calling Cancel from inside the callback stops a
        // repeating timer.
        if (!repeat || handler == null)
        {
            handler = null;
            tick = null;
        }

        else
        {
            handler.PostDelayed(timerCallback, (long)interval.TotalMilliseconds);
        }
    }

    public static HandlerTimer StartRepeating(TimeSpan interval, Action<HandlerTimer> then)
    {
        return new HandlerTimer(interval, then, true);
    }

    public static HandlerTimer StartOnce(TimeSpan after, Action<HandlerTimer> then)
    {
        return new HandlerTimer(after, then, false);
    }

    private class ActionRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        readonly Action action;
        public ActionRunnable(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            this.action = action;
        }

        public void Run() => action();
    }

}
