// Stand-in of Android.Content.ComponentName: names an app class (here it holds the .NET type).
using System;

namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { Type = type; PackageName = context?.PackageName; }
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public Type Type { get; }
        public string PackageName { get; }
        public string ClassName { get => Type?.FullName ?? className; private set => className = value; }
        string className;
        public override string ToString() => $"ComponentInfo{{{PackageName}/{ClassName}}}";
    }
}
