// Stand-in of Android.Widget.ChoiceMode.
namespace Android.Widget
{
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }
}
