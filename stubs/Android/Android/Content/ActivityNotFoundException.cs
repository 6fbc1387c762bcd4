// Stand-in of Android.Content.ActivityNotFoundException.
namespace Android.Content
{
    public class ActivityNotFoundException : System.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}
