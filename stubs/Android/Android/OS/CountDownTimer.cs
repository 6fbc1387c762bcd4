// Stand-in of Android.OS.CountDownTimer: ticks every interval on the main loop, then finishes.
using System;

namespace Android.OS
{
    public abstract class CountDownTimer : Java.Lang.Object
    {
        readonly long millisInFuture, countDownInterval;
        readonly Handler handler = new Handler(Looper.MainLooper);
        DateTime end;
        int generation;

        protected CountDownTimer(long millisInFuture, long countDownInterval)
        {
            this.millisInFuture = millisInFuture;
            this.countDownInterval = countDownInterval;
        }

        public abstract void OnTick(long millisUntilFinished);
        public abstract void OnFinish();

        public CountDownTimer Start()
        {
            int run = ++generation;
            end = DateTime.UtcNow.AddMilliseconds(millisInFuture);
            handler.Post(() => Step(run));
            return this;
        }

        public void Cancel() => generation++;

        void Step(int run)
        {
            if (run != generation) return;
            long left = (long)(end - DateTime.UtcNow).TotalMilliseconds;
            if (left <= 0) { generation++; OnFinish(); return; }
            OnTick(left);
            if (run == generation) handler.PostDelayed(() => Step(run), Math.Min(left, countDownInterval));
        }
    }
}
