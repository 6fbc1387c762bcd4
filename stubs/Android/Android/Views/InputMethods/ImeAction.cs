// Stand-in of Android.Views.InputMethods.ImeAction.
namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
