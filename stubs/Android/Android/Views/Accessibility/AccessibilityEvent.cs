// Stand-in of Android.Views.Accessibility.AccessibilityEvent: an event for accessibility services (none run here).
namespace Android.Views.Accessibility
{
    public class AccessibilityEvent : Java.Lang.Object
    {
    }
}
