// Stand-in of Java.Lang.Object: the base of every Java-side object; here a plain .NET object with a dummy handle.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; protected set; }
        public virtual void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public T JavaCast<T>() where T : class => this as T;
    }
}
