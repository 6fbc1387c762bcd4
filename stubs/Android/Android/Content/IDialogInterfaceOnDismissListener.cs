// Stand-in of Android.Content.IDialogInterfaceOnDismissListener.
namespace Android.Content
{
    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }
}
