// Stand-in of AndroidX.Camera.View.PreviewView: the view a camera preview draws into.
namespace AndroidX.Camera.View
{
    public class PreviewView : Android.Views.View
    {
        public PreviewView(Android.Content.Context context) : base(context) { }
        public object SurfaceProvider => this;
    }
}
