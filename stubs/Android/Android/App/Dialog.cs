// Stand-in of Android.App.Dialog: shown, it is listed as open on its activity (the host prints it); holds its own view tree.
using System;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnDismissListener dismissListener;
        bool cancelable = true;

        public Dialog(Context context) { Context = context; }
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        Window window;
        public Window Window => window ??= new Window(Context);
        public string Title { get; private set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetTitle(string title) => Title = title;
        public void SetTitle(int titleId) => Title = Context.GetString(titleId);
        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public bool Cancelable => cancelable;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public void SetContentView(View view) => Window.SetContentView(view);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        bool created;

        public virtual void Show()
        {
            if (IsShowing) return;
            if (!created) { created = true; OnCreate(null); }
            IsShowing = true;
            ActivityThread.Current.Dialogs.Add(this);
            Console.WriteLine($"[dialog] {Title ?? (this as AlertDialog)?.Message}");
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            ActivityThread.Current.Dialogs.Remove(this);
            dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        // A back press on an open dialog cancels it when it is cancelable.
        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void Hide() => IsShowing = false;
    }
}
