// Stand-in of Android.Content.Res.Configuration: the stand-in device is held upright.
namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }
}
