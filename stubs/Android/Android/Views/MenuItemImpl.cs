// Stand-in of the platform's menu item (com.android.internal.view.menu.MenuItemImpl).
using Android.Content;

namespace Android.Views
{
    public class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        readonly Context context;
        internal MenuItemImpl(Context context, int groupId, int itemId, string title) { this.context = context; GroupId = groupId; ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = context.GetString(title); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public Android.Graphics.Drawables.Drawable Icon { get; private set; }
        // Art is a blank placeholder.
        public IMenuItem SetIcon(int iconRes) { Icon = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent); return this; }
        public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
    }
}
