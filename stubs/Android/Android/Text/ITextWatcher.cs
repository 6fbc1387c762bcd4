// Stand-in of Android.Text.ITextWatcher.
namespace Android.Text
{
    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }
}
