// Stand-in of Java.Interop.IJavaPeerable.
namespace Java.Interop
{
    public interface IJavaPeerable : System.IDisposable
    {
    }
}
