// Stand-in of Android.App.Application: the app object; Application.Context is the one the host created.
using System;

namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        static Application current;

        public Application() { current ??= this; }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { current ??= this; }

        public static Android.Content.Context Context => current ??= new Application();
        public override Android.Content.Context ApplicationContext => this;

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTerminate() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => ActivityThread.Current.LifecycleCallbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => ActivityThread.Current.LifecycleCallbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }
}
