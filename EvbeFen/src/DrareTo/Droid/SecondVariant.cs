/*
 * Fits the FileTransferSession flow to one ECU variant by supplying only its file name, looked up
 * in resource text by numeric key.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DrareTo.Droid
{
    class SecondVariant : FileTransferSession
    {
        public SecondVariant(IEcuConnection connection, EcuProfile profile)
            : base(connection, profile)
        {
        }

        protected override string FileName
        {
            get { return ResourceText.GetString(2722); }
        }
    }
}
