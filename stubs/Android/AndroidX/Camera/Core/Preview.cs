// Stand-in of AndroidX.Camera.Core.Preview: the camera preview use case and where it draws.
namespace AndroidX.Camera.Core
{
    public class Preview : UseCase
    {
        public object SurfaceProvider { get; private set; }
        public void SetSurfaceProvider(object surfaceProvider) => SurfaceProvider = surfaceProvider;

        public class Builder
        {
            public Preview Build() => new Preview();
        }
    }
}
