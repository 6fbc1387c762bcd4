// Stand-in of Google.Android.Material.Slider.BaseSlider: a slider's listeners. As in the binding, Java's
// addOnChangeListener is not callable from C#; it is reached through Java reflection (Java.Lang.Class).
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.Slider
{
    public abstract class BaseSlider : View
    {
        readonly List<IBaseOnChangeListener> listeners = new List<IBaseOnChangeListener>();

        protected BaseSlider(Context context) : base(context) { }
        protected BaseSlider(Context context, IAttributeSet attrs) : base(context, attrs) { }

        void AddOnChangeListener(IBaseOnChangeListener listener) => listeners.Add(listener);

        public float ValueFrom { get; set; }
        public float ValueTo { get; set; } = 1f;
        public float StepSize { get; set; }
        public ILabelFormatter LabelFormatter { get; private set; }
        public void SetLabelFormatter(ILabelFormatter formatter) => LabelFormatter = formatter;

        internal void NotifyValueChange(float value, bool fromUser)
        {
            foreach (var listener in listeners.ToArray()) listener.OnValueChange(this, value, fromUser);
        }
    }
}
