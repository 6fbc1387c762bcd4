// The app's code names its resource ids as Resource (global), DrareTo.Resource, DrareTo.Droid.Resource and
// Androidinator.Resource; the others are the one class of Resource.designer.cs (nested Id, Layout, String... are inherited).
public class Resource : DrareTo.Resource
{
}

namespace DrareTo.Droid
{
    public class Resource : DrareTo.Resource
    {
    }
}

namespace Androidinator
{
    public class Resource : DrareTo.Resource
    {
    }
}
