// Stand-in of Android.Text.SpannableStringBuilder: editable text (spans are not kept).
namespace Android.Text
{
    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        readonly System.Text.StringBuilder text;
        public SpannableStringBuilder() { text = new System.Text.StringBuilder(); }
        public SpannableStringBuilder(string text) { this.text = new System.Text.StringBuilder(text); }
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public SpannableStringBuilder Append(string s) { text.Append(s); return this; }
        public override string ToString() => text.ToString();
    }
}
