// Stand-in of Android.Widget.IListAdapter.
namespace Android.Widget
{
    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }
}
