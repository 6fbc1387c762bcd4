// Stand-in of Android.OS.Handler: posts actions to the main loop, at once or after a delay.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Java.Lang;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        sealed class Entry { public object Key; public bool Cancelled; }

        readonly Looper looper;
        readonly List<Entry> pending = new List<Entry>();

        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { this.looper = looper ?? Looper.MainLooper; }

        public Looper Looper => looper;

        public bool Post(Action action) => PostDelayed(action, 0);
        public bool Post(IRunnable r) => PostDelayed(r, 0);
        public bool PostDelayed(IRunnable r, long delayMillis) => Schedule(r, r.Run, delayMillis);
        public bool PostDelayed(Action action, long delayMillis) => Schedule(action, action, delayMillis);
        public void RemoveCallbacks(Action action) => Cancel(action);
        public void RemoveCallbacks(IRunnable r) => Cancel(r);
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Cancel(null);

        void Cancel(object key)
        {
            lock (pending)
                foreach (var e in pending.FindAll(e => key == null || Equals(e.Key, key))) { e.Cancelled = true; pending.Remove(e); }
        }

        bool Schedule(object key, Action action, long delayMillis)
        {
            var entry = new Entry { Key = key };
            lock (pending) pending.Add(entry);
            void Run()
            {
                lock (pending) { if (entry.Cancelled) return; pending.Remove(entry); }
                action();
            }
            if (delayMillis <= 0) looper.Enqueue(Run);
            else Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => looper.Enqueue(Run));
            return true;
        }
    }
}
