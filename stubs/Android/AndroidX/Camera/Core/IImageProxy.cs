// Stand-in of AndroidX.Camera.Core.IImageProxy: a camera frame, its planes and size.
namespace AndroidX.Camera.Core
{
    public interface IImageProxy
    {
        int Width { get; }
        int Height { get; }
        IPlaneProxy[] GetPlanes();
        void Close();

        public interface IPlaneProxy
        {
            Java.Nio.ByteBuffer Buffer { get; }
        }
    }
}
