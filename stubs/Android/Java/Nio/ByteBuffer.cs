// Stand-in of Java.Nio.ByteBuffer: bytes read from the current position.
namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] data;
        int position;
        public ByteBuffer(byte[] data) { this.data = data; }
        public int Capacity() => data.Length;
        public ByteBuffer Get(byte[] destination)
        {
            System.Array.Copy(data, position, destination, 0, destination.Length);
            position += destination.Length;
            return this;
        }
    }
}
