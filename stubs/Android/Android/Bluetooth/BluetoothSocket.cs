// Stand-in of Android.Bluetooth.BluetoothSocket (no device, so none is ever made).
using System.IO;

namespace Android.Bluetooth
{
    public class BluetoothSocket : Java.Lang.Object
    {
        protected BluetoothSocket() { }
        public bool IsConnected => false;
        public Stream InputStream => Stream.Null;
        public Stream OutputStream => Stream.Null;
        public void Connect() => throw new Java.IO.IOException("no Bluetooth on this device");
        public void Close() { }
    }
}
