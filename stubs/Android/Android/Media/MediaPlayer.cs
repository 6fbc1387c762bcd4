// Stand-in of Android.Media.MediaPlayer: the stand-in device has no speaker; a played sound is printed.
using System;
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly int resid;
        MediaPlayer(int resid) { this.resid = resid; }
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer(resid);
        public void Start() => Console.WriteLine($"[sound] {resid}");
        public void Release() { }
    }
}
