// Stand-in of Android.Text.IInputFilter (filters are not applied by the stand-in).
namespace Android.Text
{
    public interface IInputFilter : Android.Runtime.IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }
}
