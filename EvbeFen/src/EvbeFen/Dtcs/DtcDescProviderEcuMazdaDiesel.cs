/*
 * Adds sixteen diesel-related codes to the base engine provider by merging a private table from
 * the constructor.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    class DtcDescProviderEcuMazdaDiesel : DtcDescProviderEcu
    {
        /// <summary>
        /// P2291 and P2293 also appear, with the same text, in the Mazda DISI table. Each class
        /// builds and merges its own copy, so both providers carry those two codes. Entries are
        /// grouped by sensor rather than sorted by key; for example, P0045 sits among the P042x EGR
        /// codes.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P0093", "Fuel System Leak Detected-Large leak" }
,            { "P0087", "Fuel Rail Pressure Too Low" }
,            { "P0191", "Fuel Rail Pressure Sensor-Circuit Range/Performance" }
,            { "P0193", "Fuel Rail Pressure Sensor-Circuit High" }
,            { "P0192", "Fuel Rail Pressure Sensor-Circuit Low" }
,            { "P043E", "EGR Temperature Sensor C-Circuit Range/Performance (Bank 2)" }
,            { "P043F", "EGR Temperature Sensor C-Circuit Intermittent/Erratic (Bank 2)" }
,            { "P042D", "EGR Temperature Sensor A-Circuit Range/Performance (Bank 1)" }
,            { "P0045", "EGR Temperature Sensor A-Circuit High (Bank 1)" }
,            { "P042C", "EGR Temperature Sensor A-Circuit Low (Bank 1)" }
,            { "P042F", "EGR Temperature Sensor B-Circuit Range/Performance (Bank 2)" }
,            { "P0098", "EGR Temperature Sensor B-Circuit High (Bank 2)" }
,            { "P042E", "EGR Temperature Sensor B-Circuit Low (Bank 2)" }
,            { "P1454", "Intake Manifold Pressure Sensor-Circuit Range/Performance" }
,            { "P2291", "Start Fuel shut-off valve-Circuit Low" }
,            { "P2293", "Start Fuel shut-off valve-Circuit High" }

        };

        public DtcDescProviderEcuMazdaDiesel() : base()
        {
            // Merges after base() completes. The field was filled before base() started.
            MergeEntries(extraDescs);
        }
    }
}
