// Stand-in of Android.Animation.ObjectAnimator: animates a float property of an object, e.g. "alpha" of a view
// (the property is the target's .NET property of that name, first letter upper case).
using System;

namespace Android.Animation
{
    public sealed class ObjectAnimator : Animator
    {
        ObjectAnimator(Java.Lang.Object target, string propertyName, float[] values)
        {
            Target = target;
            PropertyName = propertyName;
            this.values = values;
        }

        readonly float[] values;

        public Java.Lang.Object Target { get; }
        public string PropertyName { get; }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target, propertyName, values);

        internal override void ApplyEnd()
        {
            var name = char.ToUpperInvariant(PropertyName[0]) + PropertyName.Substring(1);
            var property = Target.GetType().GetProperty(name) ?? throw new ArgumentException("No property " + PropertyName + " on " + Target.GetType().Name);
            property.SetValue(Target, values[values.Length - 1]);
        }
    }
}
