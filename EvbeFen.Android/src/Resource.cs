namespace EvbeFen.Android
{
    /// <summary>
    /// The list kit's resource ids (the Resource class Android makes for a library): the one the app
    /// reads through it, the action bar's height attribute, is the framework's.
    /// </summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int actionBarSize = global::Android.Resource.Attribute.actionBarSize;
        }
    }
}
