// Stand-in of Android.Text.IEditable.
namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }
}
