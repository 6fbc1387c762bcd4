// Stand-in of Android.Views.InputMethods.ShowFlags.
namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }
}
