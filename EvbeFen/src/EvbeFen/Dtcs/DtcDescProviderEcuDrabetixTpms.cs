/*
 * Adds ten C-prefixed codes to the base engine provider, merging a private table in the
 * constructor as the other providers here do.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Adds body and chassis (C-prefixed) descriptions for a Drabetix unit named Tpms, on top of the
    /// base engine provider.
    /// </summary>
    class DtcDescProviderEcuDrabetixTpms : DtcDescProviderEcu
    {
        /// <summary>
        /// Most texts join a component and its fault with '|', as in "No.2 Water Valve|Stuck ON
        /// ...". C17F2 has no separator, so its text is a single part.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "C1A34", "Emergency Locking System (ELS) Motor Circuit|Open Circuit" }
,            { "C2106", "No.1 Water Valve|Stuck off" }
,            { "C2107", "No.2 Water Valve|Stuck ON or Valve Control Signal Circuit Short to Ground" }
,            { "C2108", "No.2 Water Valve|Valve Control Signal Circuit Short to Battery" }
,            { "C21F0", "Pressure Reducing Valve Assembly Low Pressure Side Temperature|Median Function" }
,            { "C2302", "Refrigerant Temperature Sensor|Malfunction" }
,            { "C2305", "Refrigerant Temperature Sensor Power Supply|Circuit Open" }
,            { "C2306", "Refrigerant Temperature Sensor Power Supply|Circuit Short to Battery" }
,            { "C2307", "Refrigerant Temperature Sensor Power Supply|Circuit Short to Ground" }
,            { "C17F2", "Battery Voltage Low" }

        };

        public DtcDescProviderEcuDrabetixTpms() : base()
        {
            // Merged once per instance, after base() has returned.
            MergeEntries(extraDescs);
        }
    }
}
