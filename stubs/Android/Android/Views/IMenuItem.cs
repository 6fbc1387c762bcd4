// Stand-in of Android.Views.IMenuItem.
namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        Android.Graphics.Drawables.Drawable Icon { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);
    }
}
