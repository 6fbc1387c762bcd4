// Stand-in of AndroidX.Lifecycle.ILifecycleOwner: what camera use cases are bound to.
namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
    }
}
