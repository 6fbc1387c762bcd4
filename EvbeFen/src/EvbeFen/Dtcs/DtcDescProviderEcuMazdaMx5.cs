/*
 * Adds two manifold pressure codes to the base engine provider, merging a private table once from
 * the constructor after base() has run.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    class DtcDescProviderEcuMazdaMx5 : DtcDescProviderEcu
    {
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P0108", "Manifold Absolute Pressure/Barometric Pressure Circuit High" }
,            { "P0107", "Manifold Absolute Pressure/Barometric Pressure Circuit Low" }

        };

        public DtcDescProviderEcuMazdaMx5() : base()
        {
            MergeEntries(extraDescs);
        }
    }
}
