// Stand-in of Android.Content.FileCreationMode.
namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }
}
