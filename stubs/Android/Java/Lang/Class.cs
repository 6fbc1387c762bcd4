// Stand-in of Java.Lang.Class: a Java class, found by its Java name among the stand-in's .NET types
// (bound names: com.google.android.material.slider.BaseSlider is Google.Android.Material.Slider.BaseSlider).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        readonly Type type;

        Class(Type type) { this.type = type; }

        public static Class ForName(string className)
        {
            var name = className.StartsWith("com.") || className.StartsWith("org.") ? className.Substring(4) : className;
            var type = typeof(Class).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new TypeLoadException("ClassNotFoundException: " + className);
            return new Class(type);
        }

        public Java.Lang.Reflect.Method[] GetDeclaredMethods() =>
            type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Select(m => new Java.Lang.Reflect.Method(m)).ToArray();
    }
}
