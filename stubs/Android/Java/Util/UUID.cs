// Stand-in of Java.Util.UUID. The app names its service UUIDs by hidden strings, so a name that is no UUID
// is kept as it is (the stand-in devices offer one service each).
namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly string value;
        UUID(string value) { this.value = value; }
        public static UUID FromString(string name) => new UUID(System.Guid.TryParse(name, out var guid) ? guid.ToString() : name);
        public override string ToString() => value;
    }
}
