// Stand-in of Android.App.NotificationImportance.
namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }
}
