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
        public T JavaCast<T>() where T : class => this is Android.Content.SystemService service ? service.As<T>() : this as T;

        // As in Xamarin, plain values convert to and from Java objects.
        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(long value) => new Boxed(value);
        public static implicit operator Object(bool value) => new Boxed(value);
        public static implicit operator Object(double value) => new Boxed(value);
        public static implicit operator Object(string value) => value == null ? null : new Boxed(value);
        public static explicit operator int(Object value) => Convert.ToInt32(((Boxed)value).Value);
        public static explicit operator long(Object value) => Convert.ToInt64(((Boxed)value).Value);
        public static explicit operator bool(Object value) => (bool)((Boxed)value).Value;
        public static explicit operator double(Object value) => Convert.ToDouble(((Boxed)value).Value);
        public static explicit operator string(Object value) => value?.ToString();

        sealed class Boxed : Object
        {
            public Boxed(object value) { Value = value; }
            public readonly object Value;
            public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            public override bool Equals(object obj) => obj is Boxed b && Equals(b.Value, Value);
            public override int GetHashCode() => Value.GetHashCode();
        }
    }
}
