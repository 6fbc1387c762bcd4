// Stand-in of AndroidX.Camera.Core.CameraSelector: which camera to bind.
namespace AndroidX.Camera.Core
{
    public class CameraSelector : Java.Lang.Object
    {
        public static CameraSelector DefaultBackCamera { get; } = new CameraSelector();
    }
}
