// Stand-in of Android.Text.ISpanned.
namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }
}
