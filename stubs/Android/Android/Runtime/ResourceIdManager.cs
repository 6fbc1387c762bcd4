// Stand-in of Android.Runtime.ResourceIdManager: the ids in Resource are fixed, nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
