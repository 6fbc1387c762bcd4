// Stand-in of the platform's ActivityThread: holds the app object, the activity stack, started services and
// open dialogs, and runs the activity lifecycle on the main loop. The host (stubs/AndroidHost) drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public sealed class ActivityThread
    {
        public static ActivityThread Current { get; } = new ActivityThread();

        readonly List<Activity> activities = new List<Activity>();
        readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        internal readonly List<Application.IActivityLifecycleCallbacks> LifecycleCallbacks = new List<Application.IActivityLifecycleCallbacks>();
        internal readonly List<Dialog> Dialogs = new List<Dialog>();

        public Application Application { get; private set; }
        public IReadOnlyList<Activity> Activities => activities;
        public Activity Top => activities.Count > 0 ? activities[activities.Count - 1] : null;
        public Dialog TopDialog => Dialogs.LastOrDefault(d => d.IsShowing);
        // The open contextual action bar, if any.
        public Android.Views.ActionMode ActionMode { get; internal set; }
        // The activity the launcher started (the first MAIN/LAUNCHER intent): the package's launch activity.
        public ComponentName LaunchComponent { get; private set; }

        public void Bind(Application application)
        {
            Application = application;
            NotificationManager.Channels.Clear();
            application.OnCreate();
        }

        // An intent that names no class goes to the app's activity whose [IntentFilter] takes it; no other app is
        // on the device, so an intent nothing takes throws (a chooser shows "no app" and returns nothing).
        public void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component?.Type ?? Resolve(intent);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                if (intent.Action != Intent.ActionChooser) throw new ActivityNotFoundException($"No Activity found to handle {intent}");
                Console.WriteLine($"[device] no app on this device takes {intent.GetParcelableExtra(Intent.ExtraIntent)}");
                if (caller != null && requestCode >= 0) new Android.OS.Handler().Post(() => caller.PerformActivityResult(requestCode, Result.Canceled, null));
                return;
            }
            if (intent.Component == null) intent.Component = new ComponentName(Application, type);
            new Android.OS.Handler().Post(() => Launch(intent, caller, requestCode));
        }

        public Type Resolve(Intent intent) =>
            (LaunchComponent?.Type ?? Application?.GetType())?.Assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)));

        void Launch(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component.Type;
            if (LaunchComponent == null && intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher))
                LaunchComponent = intent.Component;
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var existing = activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0 || attribute?.LaunchMode == LaunchMode.SingleTask;
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || attribute?.LaunchMode == LaunchMode.SingleTop;
            if (existing != null && (clearTop || (singleTop && existing == Top)))
            {
                while (Top != existing) Remove(Top);
                existing.PerformPause();
                existing.PerformNewIntent(intent);
                existing.PerformResume();
                return;
            }
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                while (Top != null) Remove(Top);

            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            var previous = Top;
            previous?.PerformPause();
            activities.Add(activity);
            activity.PerformCreate(null);
            foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityCreated(activity, null);
            // An activity that finishes in OnCreate goes on to OnDestroy alone (no start, resume, pause or stop).
            if (activity.IsFinishing) return;
            activity.PerformStart();
            foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityStarted(activity);
            activity.PerformResume();
            foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityResumed(activity);
            previous?.PerformStop();
        }

        internal void Recreate(Activity old)
        {
            int index = activities.IndexOf(old);
            if (index < 0 || old.IsFinishing) return;
            bool resumed = old.LifecycleState == Activity.State.Resumed;
            if (resumed) old.PerformPause();
            var state = old.PerformSaveInstanceState();
            foreach (var d in Dialogs.Where(d => d.Context == old).ToArray()) d.Dismiss();
            if (old.LifecycleState != Activity.State.Stopped) old.PerformStop();
            old.PerformDestroy();
            var activity = (Activity)Activator.CreateInstance(old.GetType(), true);
            activity.Intent = old.Intent;
            activity.Caller = old.Caller;
            activity.RequestCode = old.RequestCode;
            activities[index] = activity;
            activity.PerformCreate(state);
            activity.PerformStart();
            activity.PerformRestoreInstanceState(state);
            if (resumed) activity.PerformResume();
        }

        // Takes a finished activity off the stack, hands its result back and resumes the one below.
        internal void Remove(Activity activity)
        {
            if (!activities.Contains(activity)) return;
            bool wasTop = activity == Top;
            if (activity.LifecycleState == Activity.State.Resumed)
            {
                activity.PerformPause();
                foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityPaused(activity);
            }
            activities.Remove(activity);
            if (wasTop) ActionMode?.Finish();
            foreach (var d in Dialogs.Where(d => d.Context == activity).ToArray()) d.Dismiss();
            if (activity.Caller != null && activity.RequestCode >= 0 && activities.Contains(activity.Caller))
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            var top = Top;
            if (wasTop && top != null && top.LifecycleState != Activity.State.Resumed)
            {
                if (top.LifecycleState == Activity.State.Stopped) { top.PerformRestart(); top.PerformStart(); }
                top.PerformResume();
            }
            if (activity.LifecycleState != Activity.State.Stopped && activity.LifecycleState != Activity.State.Created)
            {
                activity.PerformStop();
                foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityStopped(activity);
            }
            activity.PerformDestroy();
            foreach (var c in LifecycleCallbacks.ToArray()) c.OnActivityDestroyed(activity);
        }

        // The options menu as the action bar shows it (made on first use and after InvalidateOptionsMenu).
        public Android.Views.IMenu OptionsMenu(Activity activity) => activity.GetOptionsMenu();
        // The action bar's up button, as a menu item (android.R.id.home), when the activity shows it.
        public Android.Views.IMenuItem HomeItem(Activity activity) =>
            activity.ActionBar.HomeAsUp || (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar?.Toolbar.IsNavigationShown == true
                ? new Android.Views.MenuItemImpl(activity, 0, Android.Resource.Id.Home, "home") : null;
        // A press of the up button: the options item first, else the (support) action bar's navigate-up.
        public void SelectHome(Activity activity)
        {
            if (HomeItem(activity) is Android.Views.IMenuItem home && !activity.OnOptionsItemSelected(home))
            {
                if (activity is AndroidX.AppCompat.App.AppCompatActivity compat) compat.OnSupportNavigateUp();
                else activity.OnNavigateUp();
            }
        }

        internal ComponentName StartService(Context context, Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null) return null;
            if (!services.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type, true);
                services[type] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, 1);
            return intent.Component;
        }

        internal bool StopService(Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null || !services.Remove(type, out var service)) return false;
            service.OnDestroy();
            return true;
        }
    }
}
