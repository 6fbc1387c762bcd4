// Stand-in of Android.Content.Context: the app's environment (resources, services, activities).
using System;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BatteryService = "batterymanager";
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string UsbService = "usb";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string VibratorService = "vibrator";
        public const string VibratorManagerService = "vibrator_manager";
        public const string ClipboardService = "clipboard";
        public const string ActivityService = "activity";

        protected Context() { }
        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Resources Resources => Resources.Shared;
        public AssetManager Assets => Resources.Assets;
        public virtual string PackageName => Resources.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Shared;
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { NonLocalizedLabel = new Java.Lang.String(Resources.ApplicationLabel) };
        public virtual ContentResolver ContentResolver => ContentResolver.Shared;
        public virtual Resources.Theme Theme => Resources.NewTheme();
        public virtual Java.IO.File CacheDir => Dir("cache");
        public virtual Java.IO.File FilesDir => Dir("files");

        // The app's data lives in a folder of this machine (EVBEFEN_DATA, else ~/.evbefen).
        static Java.IO.File Dir(string name)
        {
            var root = Environment.GetEnvironmentVariable("EVBEFEN_DATA");
            if (string.IsNullOrEmpty(root)) root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evbefen");
            var f = new Java.IO.File(System.IO.Path.Combine(root, name));
            f.Mkdirs();
            return f;
        }

        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Dir("app_" + name);
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => string.Format(Resources.GetString(resId), formatArgs);
        public string GetText(int resId) => Resources.GetText(resId);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id, Theme);

        // The caller's cast picks the service (see SystemService).
        public virtual SystemService GetSystemService(string name) => new SystemService(name);

        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual void StartActivity(Intent intent) => Android.App.ActivityThread.Current.StartActivity(intent, null, -1);
        public virtual ComponentName StartService(Intent service) => Android.App.ActivityThread.Current.StartService(this, service);
        public virtual bool StopService(Intent service) => Android.App.ActivityThread.Current.StopService(service);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { }
        public virtual void SendBroadcast(Intent intent) { }
    }
}
