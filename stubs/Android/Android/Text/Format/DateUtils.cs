// Stand-in of Android.Text.Format.DateUtils (the app imports the namespace and calls none of it).
namespace Android.Text.Format
{
    public static class DateUtils
    {
    }
}
