// Stand-in of Android.Views.InflateException.
namespace Android.Views
{
    public class InflateException : System.Exception
    {
        public InflateException(string message) : base(message) { }
    }
}
