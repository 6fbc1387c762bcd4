/// <summary>
/// The app's string resources by id, for screens that have no context at hand.
/// </summary>
internal static class AndroidHelper
{
    public static string GetString(int resId) => Android.App.Application.Context.GetString(resId);
}

namespace DrareTo
{
    /// <summary>
    /// The app's texts by string resource id, under the name the widget settings screens use.
    /// </summary>
    internal static class Locale
    {
        public static string GetText(int resId) => AndroidHelper.GetString(resId);
    }
}
