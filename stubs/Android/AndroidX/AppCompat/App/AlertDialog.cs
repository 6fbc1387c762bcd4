// Stand-in of AndroidX.AppCompat.App.AlertDialog: the same views and buttons as the framework alert dialog's stand-in.
using System;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AlertDialog : Android.App.AlertDialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly FrameworkBuilder builder;

            public Builder(Context context) { builder = new FrameworkBuilder(context); }

            public Builder SetTitle(string title) { builder.SetTitle(title); return this; }
            public Builder SetMessage(string message) { builder.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { builder.SetCancelable(cancelable); return this; }
            public Builder SetView(View view) { builder.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { builder.SetPositiveButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { builder.SetNegativeButton(text, handler); return this; }

            public AlertDialog Create() => (AlertDialog)builder.Create();

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            sealed class FrameworkBuilder : Android.App.AlertDialog.Builder
            {
                public FrameworkBuilder(Context context) : base(context) { }
                internal override Android.App.AlertDialog NewDialog() => new AlertDialog(Context);
            }
        }
    }
}
