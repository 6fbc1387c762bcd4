// Stand-in of AndroidHUD.MaskType (the AndroidHUD library): how the overlay covers the screen behind it.
namespace AndroidHUD
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
    }
}
