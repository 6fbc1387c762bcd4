// Stand-in of Android.Views.MenuInflater: adds the <item>s of Resources/menu/<name>.xml to a menu.
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var resources = context?.Resources ?? Resources.Shared;
            var root = XDocument.Load(resources.FileOf(menuRes, "menu")).Root;
            foreach (var item in root.Descendants("item"))
            {
                string A(string name) => (string)item.Attribute(Resources.AndroidNs + name);
                int group = item.Parent?.Name.LocalName == "group" ? resources.IdOf((string)item.Parent.Attribute(Resources.AndroidNs + "id") ?? "") : 0;
                var added = menu.Add(group, A("id") is string id ? resources.IdOf(id) : 0, 0, resources.Resolve(A("title")) ?? "");
                added.SetVisible(A("visible") != "false");
                added.SetEnabled(A("enabled") != "false");
                added.SetChecked(A("checked") == "true");
            }
        }
    }
}
