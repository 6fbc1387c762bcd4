/*
 * Adds six codes to the base engine provider, two of them shared with the Mazda diesel table,
 * through one MergeEntries call in the constructor.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    class DtcDescProviderEcuMazdaDisi : DtcDescProviderEcu
    {
        /// <summary>
        /// No table is shared between classes, so P2291 and P2293 are listed here as well.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P2291", "Start Fuel shut-off valve-Circuit Low" }
,            { "P2293", "Start Fuel shut-off valve-Circuit High" }
,            { "P2185", "DPF inlet Temperature Sensor-Circuit High" }
,            { "P2184", "DPF inlet Temperature Sensor-Circuit Low" }
,            { "P2243", "Wastegate Position Sensor-Circuit Low" }
,            { "P2244", "Wastegate Position Sensor-Circuit High" }

        };

        public DtcDescProviderEcuMazdaDisi() : base()
        {
            MergeEntries(extraDescs);
        }
    }
}
