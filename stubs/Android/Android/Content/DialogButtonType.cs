// Stand-in of Android.Content.DialogButtonType.
namespace Android.Content
{
    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }
}
