// Stand-in of Android.App.Activity: a screen; ActivityThread runs its lifecycle, its views live in its Window.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        internal enum State { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal State LifecycleState;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal MenuBuilder OptionsMenu;
        ActionBar actionBar;
        string title;

        public Activity() { }
        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Intent Intent { get; set; }
        public Application Application => ActivityThread.Current.Application;
        public override Context ApplicationContext => ActivityThread.Current.Application;
        Window window;
        public virtual Window Window => window ??= new Window(this);
        public virtual IWindowManager WindowManager => Android.Views.WindowManager.Shared;
        public virtual ActionBar ActionBar => actionBar ??= new ActionBar(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual bool IsFinishing { get; private set; }
        public virtual Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
        public bool IsDestroyed => LifecycleState == State.Destroyed;
        public Android.Net.Uri Referrer => null;
        public int TaskId => 1;
        // One task: its root is the bottom activity of the stack.
        public bool IsTaskRoot => ActivityThread.Current.Activities.Count > 0 && ActivityThread.Current.Activities[0] == this;
        public string Title
        {
            get => title ?? (Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)) as ActivityAttribute)?.Label;
            set { title = value; if (actionBar?.Toolbar != null) actionBar.Toolbar.Title = value; }
        }
        public string LocalClassName => GetType().Name;

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => Window.SetContentView(view);
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; Window.SetContentView(view); }
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public void SetTitle(int titleId) => Title = GetString(titleId);
        public void SetActionBar(Android.Widget.Toolbar toolbar) { ActionBar.Toolbar = toolbar; if (toolbar != null) toolbar.Title = Title; }

        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public override void StartActivity(Intent intent) => ActivityThread.Current.StartActivity(intent, this, -1);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.Current.StartActivity(intent, this, requestCode);
        public virtual void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
        // The options (transition animations) have no effect here.
        public void StartActivity(Intent intent, Bundle options) => StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode, Bundle options) => StartActivityForResult(intent, requestCode);
        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            new Handler().Post(() => ActivityThread.Current.Remove(this));
        }
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler().Post(action);
        }
        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);
        // A contextual action bar over this activity (one at a time).
        public ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            ActivityThread.Current.ActionMode?.Finish();
            var mode = new ActionMode(this, callback);
            if (!mode.Start()) return null;
            ActivityThread.Current.ActionMode = mode;
            mode.Finished += () => { if (ActivityThread.Current.ActionMode == mode) ActivityThread.Current.ActionMode = null; };
            return mode;
        }
        // Made again, as after a configuration change: the new instance gets the old one's saved state.
        public virtual void Recreate() => new Handler().Post(() => ActivityThread.Current.Recreate(this));
        public virtual void InvalidateOptionsMenu() => OptionsMenu = null;
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        // The stand-in device grants every permission asked for.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, p => Permission.Granted);
            new Handler().Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        // The up button when the options item handler leaves it (ActivityThread.SelectHome); no parent activity is declared here, so nothing happens.
        public virtual bool OnNavigateUp() => false;
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnLowMemory() { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

        // Input reaches the views of the window; keys, trackball and accessibility events find no receiver here.
        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);
        public virtual bool DispatchGenericMotionEvent(MotionEvent ev) => false;
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
        public virtual bool DispatchKeyShortcutEvent(KeyEvent e) => false;
        public virtual bool DispatchTrackballEvent(MotionEvent ev) => false;
        public virtual bool DispatchPopulateAccessibilityEvent(Android.Views.Accessibility.AccessibilityEvent e) => false;

        internal void PerformCreate(Bundle state) { LifecycleState = State.Created; OnCreate(state); }
        internal void PerformStart() { LifecycleState = State.Started; OnStart(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { LifecycleState = State.Resumed; OnResume(); OnWindowFocusChanged(true); }
        internal void PerformPause() { LifecycleState = State.Paused; OnPause(); }
        internal void PerformStop() { LifecycleState = State.Stopped; OnStop(); }
        internal void PerformDestroy() { LifecycleState = State.Destroyed; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal Bundle PerformSaveInstanceState() { var state = new Bundle(); OnSaveInstanceState(state); return state; }
        internal void PerformRestoreInstanceState(Bundle state) => OnRestoreInstanceState(state);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal MenuBuilder GetOptionsMenu()
        {
            if (OptionsMenu == null)
            {
                OptionsMenu = new MenuBuilder(this);
                OnCreateOptionsMenu(OptionsMenu);
            }
            OnPrepareOptionsMenu(OptionsMenu);
            return OptionsMenu;
        }
    }
}
