// Stand-in of Android.Hardware.Usb.UsbClass.
namespace Android.Hardware.Usb
{
    public enum UsbClass
    {
        PerInterface = 0,
        Comm = 2,
        CdcData = 10,
        VendorSpec = 255,
    }
}
