// Stand-in of Java.Util.UUID.
namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly System.Guid value;
        UUID(System.Guid value) { this.value = value; }
        public static UUID FromString(string name) => new UUID(System.Guid.Parse(name));
        public override string ToString() => value.ToString();
    }
}
