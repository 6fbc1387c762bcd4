// Stand-in of Android.App.AlertDialog: its title, message, item rows, custom view and buttons are real views
// (a ListView and Buttons) in its window, so the host prints them and presses them like any other view.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class AlertDialog : Dialog
    {
        readonly LinearLayout panel;
        readonly TextView message;
        readonly FrameLayout custom;
        readonly LinearLayout buttonBar;

        protected internal AlertDialog(Context context) : base(context)
        {
            panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            panel.AddView(message = new TextView(context) { Visibility = ViewStates.Gone });
            panel.AddView(ListView = new ListView(context) { Visibility = ViewStates.Gone });
            panel.AddView(custom = new FrameLayout(context));
            panel.AddView(buttonBar = new LinearLayout(context));
            SetContentView(panel);
        }

        public ListView ListView { get; }
        internal string Message => message.Visibility == ViewStates.Visible ? message.Text : null;

        public void SetMessage(string text)
        {
            message.Text = text;
            message.Visibility = text == null ? ViewStates.Gone : ViewStates.Visible;
        }
        public void SetView(View view) { custom.RemoveAllViews(); if (view != null) custom.AddView(view); }

        public Button GetButton(int whichButton)
        {
            for (int i = 0; i < buttonBar.ChildCount; i++)
                if (buttonBar.GetChildAt(i) is Button b && b.Tag is Which w && w.Button == whichButton) return b;
            return null;
        }

        // A button that calls its handler, then closes the dialog (as long as the app has not taken over its clicks).
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            if (GetButton(whichButton) is Button old) buttonBar.RemoveView(old);
            var button = new Button(Context) { Text = text, Tag = new Which(whichButton) };
            button.Click += (s, e) => { handler?.Invoke(this, new DialogClickEventArgs(whichButton)); Dismiss(); };
            int at = 0;
            while (at < buttonBar.ChildCount && ((Which)buttonBar.GetChildAt(at).Tag).Button < whichButton) at++;
            buttonBar.AddView(button, at);
        }

        sealed class Which : Java.Lang.Object
        {
            public Which(int button) { Button = button; }
            public int Button { get; }
            public override string ToString() => ((DialogButtonType)Button).ToString();
        }

        public class Builder : Java.Lang.Object
        {
            string title, message;
            View view;
            int viewLayout;
            bool cancelable = true;
            IDialogInterfaceOnDismissListener dismissListener;
            EventHandler cancelHandler;
            readonly (int Which, string Text, EventHandler<DialogClickEventArgs> Handler)?[] buttons = new (int, string, EventHandler<DialogClickEventArgs>)?[3];
            string[] items;
            int checkedItem = -2;
            bool[] checkedItems;
            IListAdapter adapter;
            EventHandler<DialogClickEventArgs> itemHandler;
            EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;

            public Builder(Context context) { Context = context; }
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context { get; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
            public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetIcon(int iconId) => this;
            public Builder SetIcon(Android.Graphics.Drawables.Drawable icon) => this;
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetView(int layoutResId) { viewLayout = layoutResId; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dismissListener = listener; return this; }
            public Builder SetOnCancelListener(EventHandler handler) { cancelHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, Context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, Context.GetString(textId), handler);
            Builder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)which + 3] = ((int)which, text, handler); return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { this.items = items; itemHandler = handler; return this; }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { this.items = items; this.checkedItem = checkedItem; itemHandler = handler; return this; }
            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, EventHandler<DialogClickEventArgs> handler) { this.adapter = adapter; this.checkedItem = checkedItem; itemHandler = handler; return this; }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) { this.items = items; this.checkedItems = checkedItems; multiHandler = handler; return this; }

            public AlertDialog Create()
            {
                var dialog = NewDialog();
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetCancelable(cancelable);
                if (dismissListener != null) dialog.SetOnDismissListener(dismissListener);
                if (cancelHandler != null) dialog.CancelEvent += cancelHandler;
                if (view != null) dialog.SetView(view);
                else if (viewLayout != 0) dialog.SetView(LayoutInflater.From(Context).Inflate(viewLayout, null));
                foreach (var b in buttons)
                    if (b != null) dialog.SetButton(b.Value.Which, b.Value.Text, b.Value.Handler);
                if (items != null || adapter != null)
                {
                    var list = dialog.ListView;
                    list.Visibility = ViewStates.Visible;
                    list.ChoiceMode = checkedItems != null ? ChoiceMode.Multiple : checkedItem != -2 ? ChoiceMode.Single : ChoiceMode.None;
                    list.Adapter = adapter ?? new ArrayAdapter(Context, list.ChoiceMode == ChoiceMode.None ? Android.Resource.Layout.SimpleListItem1 : Android.Resource.Layout.SimpleListItemMultipleChoice, items);
                    if (checkedItem >= 0) list.SetItemChecked(checkedItem, true);
                    if (checkedItems != null) for (int i = 0; i < checkedItems.Length; i++) list.SetItemChecked(i, checkedItems[i]);
                    list.ItemClick += (s, e) =>
                    {
                        if (multiHandler != null)
                        {
                            if (checkedItems != null) checkedItems[e.Position] = list.IsItemChecked(e.Position);
                            multiHandler(dialog, new DialogMultiChoiceClickEventArgs(e.Position, list.IsItemChecked(e.Position)));
                            return;
                        }
                        itemHandler?.Invoke(dialog, new DialogClickEventArgs(e.Position));
                        if (list.ChoiceMode == ChoiceMode.None) dialog.Dismiss();
                    };
                }
                return dialog;
            }

            // Not in Android: the dialog Create fills in (AndroidX's builder makes its own kind).
            internal virtual AlertDialog NewDialog() => new AlertDialog(Context);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
