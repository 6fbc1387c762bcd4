/*
 * Fits the FlashProgrammer flow to one ECU variant by supplying its payload name, start and base
 * addresses, and false for verify-after-write.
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
    class FirstVariant : FlashProgrammer
    {
        public FirstVariant(IEcuConnection connection, EcuProfile profile)
            : base(connection, profile)
        {
        }

        protected override string PayloadName
        {
            // The payload name comes from the resource text table by numeric key, not from a
            // literal.
            get { return ResourceText.GetString(2736); }
        }

        protected override uint StartAddress
        {
            get { return 4294893568U; }
        }

        protected override uint BaseAddress
        {
            get { return 16384U; }
        }

        protected override bool VerifyAfterWrite
        {
            get { return false; }
        }
    }
}
