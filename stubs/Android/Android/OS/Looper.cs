// Stand-in of Android.OS.Looper: the main loop is a queue of actions that the host (the device) drains on its thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Looper : Java.Lang.Object
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);

        Looper(Thread thread) { Thread = thread; }

        public static Looper MainLooper { get; } = new Looper(System.Threading.Thread.CurrentThread);
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;
        public Thread Thread { get; private set; }
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == Thread;

        // Not in Android: the host calls these to own and drain the main loop.
        public static void PrepareMainLooper()
        {
            MainLooper.Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext());
        }
        internal void Enqueue(Action action) { queue.Enqueue(action); posted.Set(); }
        public int RunPending()
        {
            int n = 0;
            while (queue.TryDequeue(out var action)) { action(); n++; }
            return n;
        }
        // As on Android, an await on the main thread continues on the main loop.
        sealed class MainSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (MainLooper.IsCurrentThread) d(state);
                else { using var done = new ManualResetEventSlim(); MainLooper.Enqueue(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        public bool WaitForPost(int milliseconds) => posted.WaitOne(milliseconds);
    }
}
