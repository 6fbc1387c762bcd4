/// <summary>
/// The app's string resources by id, for screens that have no context at hand.
/// </summary>
internal static class AndroidHelper
{
    public static string GetString(int resId) => Android.App.Application.Context.GetString(resId);
}
