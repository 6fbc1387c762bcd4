// Stand-in of Android.Views.LayoutInflater: builds views from Resources/layout/<name>.xml. Each element names a
// view class (TextView -> Android.Widget.TextView, a dotted name -> that class, matched without case), made with
// its (Context, IAttributeSet) constructor, so each view reads its own attributes (android:id="@+id/x" -> Resource.Id.x).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(resource, attachToRoot ? root : null);
            if (attachToRoot && root != null)
            {
                if (view != root) root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(int resource, ViewGroup mergeInto)
        {
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItem1:
                    return new TextView(Context) { Id = Android.Resource.Id.Text1 };
                case Android.Resource.Layout.SimpleListItem2:
                    var two = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Vertical };
                    two.AddView(new TextView(Context) { Id = Android.Resource.Id.Text1 });
                    two.AddView(new TextView(Context) { Id = Android.Resource.Id.Text2 });
                    return two;
                case Android.Resource.Layout.SimpleListItemMultipleChoice:
                    return new CheckedTextView(Context) { Id = Android.Resource.Id.Text1 };
            }
            var resources = Context?.Resources ?? Resources.Shared;
            var root = XDocument.Load(resources.FileOf(resource, "layout")).Root;
            if (root.Name.LocalName == "merge")
            {
                var parent = mergeInto ?? throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(root, parent, resources);
                return parent;
            }
            return Create(root, resources);
        }

        View Create(XElement element, Resources resources)
        {
            var attrs = new XmlAttributeSet(element, resources);
            if (element.Name.LocalName == "include")
            {
                var included = Build(resources.IdOf(attrs.GetValue("layout", "")), null);
                if (attrs.GetValue("id") != null) included.Id = attrs.GetId("id", View.NoId);
                if (attrs.GetValue("visibility") == "gone") included.Visibility = ViewStates.Gone;
                return included;
            }
            var name = element.Name.LocalName == "view" ? attrs.GetValue("class", "") : element.Name.LocalName;
            var view = element.Name.LocalName == "fragment"
                ? new FrameLayout(Context, attrs)
                : (View)Activator.CreateInstance(ClassOf(name), Context, attrs);
            if (view is ViewGroup group) AddChildren(element, group, resources);
            return view;
        }

        void AddChildren(XElement element, ViewGroup parent, Resources resources)
        {
            foreach (var child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
                parent.AddView(Create(child, resources));
        }

        static Type ClassOf(string name)
        {
            lock (classes)
            {
                if (classes.TryGetValue(name, out var found)) return found;
                // A bound class drops the "com." of its Java package (com.google.android.material.slider.Slider),
                // Play services' the "com.google." (com.google.android.gms.maps.MapView).
                var candidates = name.Contains('.') ? new[] { name, name.StartsWith("com.") ? name.Substring(4) : name, name.StartsWith("com.google.") ? name.Substring(11) : name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && candidates.Any(c => string.Equals(t.FullName, c, StringComparison.OrdinalIgnoreCase)))
                    ?? throw new InflateException($"Error inflating class {name}");
                return classes[name] = type;
            }
        }
    }
}
