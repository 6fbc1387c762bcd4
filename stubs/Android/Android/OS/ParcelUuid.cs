// Stand-in of Android.OS.ParcelUuid.
namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        readonly System.Guid uuid;
        ParcelUuid(System.Guid uuid) { this.uuid = uuid; }
        public static ParcelUuid FromString(string uuid) => new ParcelUuid(System.Guid.Parse(uuid));
        public override string ToString() => uuid.ToString();
    }
}
