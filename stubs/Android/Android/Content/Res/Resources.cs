// Stand-in of Android.Content.Res.Resources: the app's resources, read from the Resources folder beside the
// program (EvbeFen/Resources, copied to the output) and named by the constants of the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // The folder holding layout/, menu/, values/ and AndroidManifest.xml; set it to read another one.
        public static string Directory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        Dictionary<int, (string Kind, string Name)> names;
        Dictionary<(string, string), int> ids;
        Dictionary<(string, string), XElement> values;

        public DisplayMetrics DisplayMetrics => DisplayMetrics.Screen();
        public AssetManager Assets => AssetManager.Shared;
        public Configuration Configuration => new Configuration();

        public string PackageName => ReadManifest()?.Attribute("package")?.Value ?? "app";
        internal string VersionName => ReadManifest()?.Attribute(AndroidNs + "versionName")?.Value ?? "1.0";
        internal int VersionCode => int.TryParse(ReadManifest()?.Attribute(AndroidNs + "versionCode")?.Value, out var code) ? code : 1;
        internal string ApplicationLabel => ReadManifest()?.Element("application")?.Attribute(AndroidNs + "label")?.Value ?? "";

        static XElement ReadManifest()
        {
            var path = Path.Combine(Directory, "AndroidManifest.xml");
            return File.Exists(path) ? XDocument.Load(path).Root : null;
        }

        // The app's Resource class: a class named Resource with nested Id/Layout/... classes of int constants.
        void LoadIds()
        {
            if (names != null) return;
            names = new Dictionary<int, (string, string)>();
            ids = new Dictionary<(string, string), int>();
            var kinds = new[] { typeof(Android.Resource) }.Concat(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a != typeof(Resources).Assembly)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedTypes().Length > 0));
            foreach (var resource in kinds)
                foreach (var kind in resource.GetNestedTypes())
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int id = (int)f.GetValue(null);
                        string k = kind.Name.ToLowerInvariant();
                        names.TryAdd(id, (k, f.Name));
                        ids.TryAdd((k, f.Name), id);
                    }
        }

        // (kind, name) of an id: kind is the Resource nested class name in lower case (id, layout, string, menu...).
        internal (string Kind, string Name)? NameOf(int id)
        {
            LoadIds();
            return names.TryGetValue(id, out var n) ? n : null;
        }

        public string GetResourceEntryName(int resid) => NameOf(resid)?.Name ?? throw new NotFoundException($"Resource ID #0x{resid:x}");

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            LoadIds();
            return ids.TryGetValue((defType, name), out var id) ? id : 0;
        }

        // "@+id/name", "@id/name", "@string/name" -> the id; 0 if the app has none of that name.
        internal int IdOf(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return parts.Length == 2 ? GetIdentifier(parts[1], parts[0] == "anim" ? "animation" : parts[0], null) : 0;
        }

        // The file of a layout/menu/xml id, e.g. Resources/layout/main.xml.
        internal string FileOf(int id, string kind)
        {
            var n = NameOf(id);
            if (n == null || n.Value.Kind != kind) throw new NotFoundException($"Resource ID #0x{id:x} is not a {kind}");
            var path = Path.Combine(Directory, kind, n.Value.Name + ".xml");
            if (!File.Exists(path)) throw new NotFoundException($"{kind} '{n.Value.Name}' has no file {path}");
            return path;
        }

        void LoadValues()
        {
            if (values != null) return;
            values = new Dictionary<(string, string), XElement>();
            var dir = Path.Combine(Directory, "values");
            if (System.IO.Directory.Exists(dir))
                foreach (var file in System.IO.Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                        values[(e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName, (string)e.Attribute("name"))] = e;
        }

        XElement Value(int id, string kind)
        {
            LoadValues();
            var n = NameOf(id);
            if (n != null && values.TryGetValue((kind, n.Value.Name), out var v)) return v;
            throw new NotFoundException($"{kind} resource ID #0x{id:x} ({n?.Name}) is not in {Path.Combine(Directory, "values")}");
        }

        // A value that may itself refer to another resource (@string/x, @color/x).
        internal string Resolve(string value)
        {
            if (value != null && value.StartsWith("@") && value.Contains('/') && !value.StartsWith("@+"))
            {
                var kind = value.Substring(1, value.IndexOf('/') - 1);
                if (kind == "string" || kind == "color" || kind == "dimen") return Resolve(Value(IdOf(value), kind).Value);
            }
            return value;
        }

        public string GetString(int id) => Resolve(Value(id, "string").Value).Replace("\\'", "'").Replace("\\n", "\n").Replace("\\\"", "\"");
        public string GetString(int id, params object[] formatArgs) => string.Format(GetString(id), formatArgs);
        public string GetText(int id) => GetString(id);
        public bool GetBoolean(int id) => Resolve(Value(id, "bool").Value).Trim() == "true";
        public Android.Graphics.Color GetColor(int id) => GetColor(id, null);
        public Android.Graphics.Color GetColor(int id, Theme theme) =>
            id == Android.Resource.Color.PrimaryTextLight ? Android.Graphics.Color.Black : Android.Graphics.Color.ParseColor(Resolve(Value(id, "color").Value).Trim());
        // Drawables are blank placeholders.
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
        public float GetDimension(int id)
        {
            var text = Resolve(Value(id, "dimen").Value).Trim();
            int unit = text.IndexOfAny("abcdefghijklmnopqrstuvwxyz".ToCharArray());
            float number = float.Parse(unit < 0 ? text : text.Substring(0, unit), System.Globalization.CultureInfo.InvariantCulture);
            return unit < 0 || text.Substring(unit) == "px" ? number : number * DisplayMetrics.Density;
        }
        public Theme NewTheme() => new Theme(this);

        // The value a style of values/ (or a style it inherits through parent="...") gives an attribute; a
        // framework attribute is named android:camelCase there (android:textColorPrimary), the app's by its name.
        internal string StyleItem(int styleId, int attributeId)
        {
            var attribute = NameOf(attributeId);
            if (attribute == null) return null;
            string item = attributeId < 0x7F000000
                ? "android:" + char.ToLowerInvariant(attribute.Value.Name[0]) + attribute.Value.Name.Substring(1)
                : attribute.Value.Name;
            LoadValues();
            for (var name = NameOf(styleId)?.Name; name != null && values.TryGetValue(("style", name), out var style); name = (string)style.Attribute("parent"))
                if (style.Elements("item").FirstOrDefault(e => (string)e.Attribute("name") == item) is XElement found)
                    return found.Value.Trim();
            return null;
        }

        public class Theme : Java.Lang.Object
        {
            internal Theme(Resources resources) { Resources = resources; }
            public Resources Resources { get; }
            int style;
            public void ApplyStyle(int resId, bool force) => style = resId;
            // An attribute resolves to the colour the theme's style gives it. Without one, the colour of controls and
            // action bar icons (android:colorControlNormal) is the primary text colour.
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                if (style != 0 && Resources.StyleItem(style, resid) is string value)
                {
                    outValue.Type = DataType.FirstColorInt;
                    outValue.Data = Android.Graphics.Color.ParseColor(Resources.Resolve(value).Trim()).ToArgb();
                    return true;
                }
                if (resid != Android.Resource.Attribute.ColorControlNormal) return false;
                outValue.ResourceId = Android.Resource.Color.PrimaryTextLight;
                return true;
            }
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
