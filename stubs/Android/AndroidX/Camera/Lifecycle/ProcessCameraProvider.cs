// Stand-in of AndroidX.Camera.Lifecycle.ProcessCameraProvider: the device has no camera, so it has none to bind.
using AndroidX.Camera.Core;

namespace AndroidX.Camera.Lifecycle
{
    public class ProcessCameraProvider : Java.Lang.Object
    {
        public static Google.Common.Util.Concurrent.IListenableFuture GetInstance(Android.Content.Context context) => new Done(new ProcessCameraProvider());

        public bool HasCamera(CameraSelector selector) => false;
        public void UnbindAll() { }
        public void BindToLifecycle(AndroidX.Lifecycle.ILifecycleOwner owner, CameraSelector selector, params UseCase[] useCases)
            => throw new System.InvalidOperationException("No camera");

        class Done : Google.Common.Util.Concurrent.IListenableFuture
        {
            readonly Java.Lang.Object result;
            public Done(Java.Lang.Object result) { this.result = result; }
            public void AddListener(Java.Lang.IRunnable listener, Java.Util.Concurrent.IExecutor executor) => executor.Execute(listener);
            public Java.Lang.Object Get() => result;
        }
    }
}
