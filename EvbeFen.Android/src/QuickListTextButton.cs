using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    public class QuickListTextButton : QuickListItem
    {
        private readonly string text;
        private readonly string buttonText;
        private readonly Action click;

        public QuickListTextButton(string text, string buttonText, Action click) : base(null)
        {
            this.text = text;
            this.buttonText = buttonText;
            this.click = click;
        }

        public override View CreateView(Context context)
        {
            Button button = new Button(context) { Text = buttonText };
            button.Click += (sender, e) => click();
            return CreateRow(context, CreateTextView(context, text), button);
        }
    }
}
