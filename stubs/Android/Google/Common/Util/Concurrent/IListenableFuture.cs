// Stand-in of Google.Common.Util.Concurrent.IListenableFuture (Guava): a result with listeners run when it is done.
namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
        void AddListener(Java.Lang.IRunnable listener, Java.Util.Concurrent.IExecutor executor);
        Java.Lang.Object Get();
    }
}
