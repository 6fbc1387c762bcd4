// The app's code names its resource ids as Resource (global), DrareTo.Resource and DrareTo.Droid.Resource;
// the two others are the one class of Resource.designer.cs (nested Id, Layout, String... are inherited).
public class Resource : DrareTo.Resource
{
}

namespace DrareTo.Droid
{
    public class Resource : DrareTo.Resource
    {
    }
}
