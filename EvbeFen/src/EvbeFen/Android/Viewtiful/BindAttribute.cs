using System;

namespace EvbeFen.Android.Viewtiful
{
    public class BindAttribute : Attribute
    {
        /// <summary>
        /// Android layout resource id a property marked with this attribute is bound to.
        /// </summary>
        readonly int _ResourceId;

        public int ResourceId
        {
            get { return _ResourceId; }
        }

        public BindAttribute(int resourceId)
        {
            _ResourceId = resourceId;
        }
    }
}
