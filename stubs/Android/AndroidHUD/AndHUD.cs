// Stand-in of AndroidHUD.AndHUD (the AndroidHUD library's progress, success and error overlay): prints what it
// would show to the console.
using System;
using Android.Content;

namespace AndroidHUD
{
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, bool centered = true)
        {
            Console.WriteLine(progress < 0 ? $"[progress] {status}" : $"[progress] {status} {progress}%");
        }

        public void ShowSuccess(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null)
        {
            Console.WriteLine($"[success] {status}");
        }

        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null)
        {
            Console.WriteLine($"[error] {status}");
        }

        public void Dismiss(Context context = null)
        {
        }
    }
}
