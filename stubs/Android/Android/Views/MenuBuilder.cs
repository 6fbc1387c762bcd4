// Stand-in of the platform's menu (com.android.internal.view.menu.MenuBuilder): a list of menu items.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        readonly Context context;
        readonly List<MenuItemImpl> items = new List<MenuItemImpl>();
        public MenuBuilder(Context context) { this.context = context; }
        public IReadOnlyList<MenuItemImpl> Items => items;
        public int Size() => items.Count;
        public IMenuItem GetItem(int index) => items[index];
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(context, groupId, itemId, title);
            items.Add(item);
            return item;
        }
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
        public void Clear() => items.Clear();
    }
}
