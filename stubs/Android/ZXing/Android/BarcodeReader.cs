// Stand-in of ZXing.Android.BarcodeReader (ZXing mobile): hands on to ZXing.Net's reader of luminance sources.
namespace ZXing.Android
{
    public class BarcodeReader : ZXing.BarcodeReaderGeneric
    {
    }
}
