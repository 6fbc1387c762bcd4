// Stand-in of AndroidX.Camera.Core.UseCase: the base of the camera's preview and analysis.
namespace AndroidX.Camera.Core
{
    public abstract class UseCase : Java.Lang.Object
    {
    }
}
