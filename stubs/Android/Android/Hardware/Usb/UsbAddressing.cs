// Stand-in of Android.Hardware.Usb.UsbAddressing.
namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0,
        In = 128,
    }
}
