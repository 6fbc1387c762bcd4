// Stand-in of Android.Text.InputFilterLengthFilter: keeps an edited text to at most Max characters.
namespace Android.Text
{
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }

        public int Max { get; }

        // null keeps the new text as typed; otherwise the part of it that still fits.
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep >= end - start) return null;
            var text = new System.Text.StringBuilder();
            for (int i = start; i < start + System.Math.Max(keep, 0); i++) text.Append(source.CharAt(i));
            return new Java.Lang.String(text.ToString());
        }
    }
}
