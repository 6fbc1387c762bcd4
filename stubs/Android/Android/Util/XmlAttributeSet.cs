// Part of the LayoutInflater stand-in: the android: attributes of one layout element, resolved against the resources.
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Util
{
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XAttribute[] attributes;
        readonly Resources resources;

        internal XmlAttributeSet(XElement element, Resources resources)
        {
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
            this.resources = resources;
        }

        public int AttributeCount => attributes.Length;
        public string GetAttributeName(int index) => attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => attributes[index].Value;
        public string GetAttributeValue(string namespaceUri, string name) => (string)attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri));

        // The raw value of an attribute, whatever its namespace prefix.
        internal string GetValue(string name, string defaultValue = null) => GetAttributeValue(null, name) ?? defaultValue;
        // Text, with @string/x looked up.
        internal string GetText(string name) => resources.Resolve(GetValue(name));
        internal int GetId(string name, int defaultValue) => GetValue(name) is string v ? resources.IdOf(v) : defaultValue;
        internal bool GetBool(string name, bool defaultValue) => GetValue(name) is string v ? v == "true" : defaultValue;
    }
}
