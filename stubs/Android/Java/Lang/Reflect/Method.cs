// Stand-in of Java.Lang.Reflect.Method: a method of a class, called by reflection on the .NET method it stands for.
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method) { this.method = method; }

        // The Java name: the .NET name with a lower-case first letter.
        public string Name => char.ToLowerInvariant(method.Name[0]) + method.Name.Substring(1);

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) => (Java.Lang.Object)method.Invoke(obj, args);
    }
}
