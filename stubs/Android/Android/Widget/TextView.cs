// Stand-in of Android.Widget.TextView: holds its text (android:text from the layout) and tells text watchers of changes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if (attrs is XmlAttributeSet a)
            {
                text = a.GetText("text") ?? "";
                Hint = a.GetText("hint");
            }
        }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string Text
        {
            get => text;
            set
            {
                value ??= "";
                if (value == text) return;
                var before = text;
                foreach (var w in watchers.ToArray()) w.BeforeTextChanged(new Java.Lang.String(before), 0, before.Length, value.Length);
                text = value;
                foreach (var w in watchers.ToArray()) w.OnTextChanged(new Java.Lang.String(value), 0, before.Length, value.Length);
                var editable = new SpannableStringBuilder(value);
                foreach (var w in watchers.ToArray()) w.AfterTextChanged(editable);
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public virtual string Hint { get; set; }
        public virtual string Error { get; set; }
        public virtual InputTypes InputType { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public virtual float TextSize { get; set; } = 14f;
        public virtual Android.Graphics.Typeface Typeface { get; set; }
        public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Android.Graphics.Color.Black);
        public virtual Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetTextColor(Android.Graphics.Color color) => TextColors = ColorStateList.ValueOf(color);
        public void SetTextColor(ColorStateList colors) => TextColors = colors;
        public virtual void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetMinLines(int minLines) => MinLines = minLines;
        public int MinLines { get; private set; }
        public void SetFilters(IInputFilter[] filters) { }
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        TextEvents events;
        TextEvents Events { get { if (events == null) AddTextChangedListener(events = new TextEvents(this)); return events; } }
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged { add => Events.Before += value; remove => Events.Before -= value; }
        public event EventHandler<TextChangedEventArgs> TextChanged { add => Events.Changed += value; remove => Events.Changed -= value; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged { add => Events.After += value; remove => Events.After -= value; }
        public event EventHandler<EditorActionEventArgs> EditorAction;

        sealed class TextEvents : Java.Lang.Object, ITextWatcher
        {
            readonly TextView owner;
            public TextEvents(TextView owner) { this.owner = owner; }
            public EventHandler<TextChangedEventArgs> Before, Changed;
            public EventHandler<AfterTextChangedEventArgs> After;
            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) => Before?.Invoke(owner, new TextChangedEventArgs(s.ToString(), start, count, after));
            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) => Changed?.Invoke(owner, new TextChangedEventArgs(s.ToString(), start, before, count));
            public void AfterTextChanged(IEditable s) => After?.Invoke(owner, new AfterTextChangedEventArgs(s));
        }

        public enum BufferType { Normal, Spannable, Editable }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }
}
