// Stand-in of Android.Text.SpannableString: text with spans (the spans are kept, not drawn).
using System.Collections.Generic;

namespace Android.Text
{
    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();
        public SpannableString(string source) { text = source ?? ""; }
        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString()) { }
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end));
        public override string ToString() => text;
    }
}
