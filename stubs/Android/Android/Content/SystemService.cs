// Part of the Context stand-in: what GetSystemService hands out. The device has one service of each kind; the
// caller's cast (or JavaCast) to the service type it expects picks it, so the name is not needed (the app's
// names are hidden strings). A service type declares `explicit operator T(SystemService s) => s.Get(() => new T())`.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public sealed class SystemService : Java.Lang.Object
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        internal SystemService(string name) { Name = name; }
        public string Name { get; }

        // The one service of type T on the device, made on first use.
        public T Get<T>(Func<T> create) where T : class
        {
            lock (services)
            {
                if (!services.TryGetValue(typeof(T), out var service)) services[typeof(T)] = service = create();
                return (T)service;
            }
        }

        internal T As<T>() where T : class
        {
            if (typeof(T).IsAssignableFrom(typeof(Android.Views.WindowManager))) return Android.Views.WindowManager.Shared as T;
            var cast = typeof(T).GetMethod("op_Explicit", new[] { typeof(SystemService) });
            return cast == null ? null : (T)cast.Invoke(null, new object[] { this });
        }
    }
}
