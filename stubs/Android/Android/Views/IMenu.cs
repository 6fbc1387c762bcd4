// Stand-in of Android.Views.IMenu.
namespace Android.Views
{
    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void RemoveItem(int id);
        void Clear();
    }
}
