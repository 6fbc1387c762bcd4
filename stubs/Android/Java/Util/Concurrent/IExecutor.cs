// Stand-in of Java.Util.Concurrent.IExecutor: runs a task.
namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }
}
