using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    /// <summary>
    /// A text row with a switch; each change raises changed with this item and the new state.
    /// </summary>
    public class QuickListSwitch : QuickListItem
    {
        private readonly string text;
        private readonly EventHandler<bool> changed;

        public QuickListSwitch(string text, bool isChecked, EventHandler<bool> changed, object tag = null) : base(tag)
        {
            this.text = text;
            IsChecked = isChecked;
            this.changed = changed;
        }

        public bool IsChecked { get; private set; }

        public override View CreateView(Context context)
        {
            Switch view = new Switch(context) { Text = text, Checked = IsChecked };
            view.CheckedChange += (sender, e) =>
            {
                IsChecked = e.IsChecked;
                changed?.Invoke(this, e.IsChecked);
            };
            return view;
        }
    }
}
