// Stand-in of Android.Text.Method.IMovementMethod.
namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }
}
