/*
 * Attaches particulate filter and exhaust gas temperature codes to the base engine provider. Like
 * the other providers here, it builds a private dictionary whenever an instance is created and
 * passes it to MergeEntries from the constructor, after the base constructor has run. No state is
 * shared between instances of this class. Each one allocates and fills its own table, so the full
 * set of pairs is rebuilt on every construction.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Inherits from DtcDescProviderEcu, the same parent as every other provider here, and adds
    /// only a field and a constructor.
    /// </summary>
    class DtcDescProviderEcuMitsubishiTcm : DtcDescProviderEcu
    {
        /// <summary>
        /// Many texts repeat under different keys in a fixed pattern. Within the P113x, P114x,
        /// P215x and P235x blocks, the key ending in F reads Ash Overload, E reads Soot Overload, D
        /// reads Regeneration Duration and C reads Regeneration Frequency. So P235E traced through
        /// the table gives "Gasoline Particulate Filter Soot Overload". Repeated text is allowed,
        /// but keys must be distinct: the collection initializer calls Add for each pair, and Add
        /// throws ArgumentException on a key already present. Keys use uppercase hex letters and
        /// the default comparer is case-sensitive, so a lowercase lookup such as p235e misses here.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P215A", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit Low" }
,            { "P2159", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit High" }
,            { "P2156", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit Performance" }
,            { "P2808", "Gasoline Particulate Filter Efficiency Below Threshold" }
,            { "P2807", "Gasoline Particulate Filter Temperature Sensor 2 Circuit Performance" }
,            { "P213F", "Gasoline Particulate Filter Temperature Sensor 1 Performance" }
,            { "P213E", "Gasoline Particulate Filter Temperature 2 Performance" }
,            { "P213D", "Gasoline Particulate Filter Temperature 1 Performance" }
,            { "P213C", "Gasoline Particulate Filter DPF Temperature Too High" }
,            { "P113F", "Gasoline Particulate Filter Ash Overload" }
,            { "P113E", "Gasoline Particulate Filter Soot Overload" }
,            { "P113D", "Gasoline Particulate Filter Regeneration Duration" }
,            { "P113C", "Gasoline Particulate Filter Regeneration Frequency" }
,            { "P2146", "Gasoline Exhaust Temperature Sensor 1 Circuit Low (Bank 1)" }
,            { "P2145", "Gasoline Exhaust Temperature Sensor 1 Circuit High (Bank 1)" }
,            { "P2134", "Gasoline Exhaust Temperature Sensor 1 Circuit Low" }
,            { "P2147", "Gasoline Exhaust Temperature Sensor 1 Circuit Open (Bank 1)" }
,            { "P2113", "Gasoline Particulate Filter Inlet Pressure Sensor Performance" }
,            { "P2112", "Gasoline Particulate Filter Inlet Pressure Too Low" }
,            { "P2111", "Gasoline Particulate Filter Inlet Pressure Too High" }
,            { "P2110", "Gasoline Particulate Filter Filtering Performance" }
,            { "P2828", "Gasoline Particulate Filter Efficiency Below Threshold" }
,            { "P2827", "Gasoline Particulate Filter Temperature Sensor 2 Circuit Performance" }
,            { "P214F", "Gasoline Particulate Filter Temperature Sensor 1 Performance" }
,            { "P214E", "Gasoline Particulate Filter Temperature Sensor 2 Performance" }
,            { "P214D", "Gasoline Particulate Filter Temperature Sensor 1 Too High" }
,            { "P214C", "Gasoline Particulate Filter Temperature Too High" }
,            { "P114F", "Gasoline Particulate Filter Ash Overload" }
,            { "P114E", "Gasoline Particulate Filter Soot Overload" }
,            { "P114D", "Gasoline Particulate Filter Regeneration Duration" }
,            { "P114C", "Gasoline Particulate Filter Regeneration Frequency" }
,            { "P216A", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit Low" }
,            { "P2169", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit High" }
,            { "P2166", "Gasoline Particulate Filter DPF Inlet Pressure Sensor Circuit Performance" }
,            { "P216B", "Gasoline Particulate Filter DPF Outlet Pressure Sensor Circuit Low" }
,            { "P2163", "Gasoline Particulate Filter DPF Outlet Pressure Sensor Circuit High" }
,            { "P2154", "Gasoline Particulate Filter Efficiency Too Low" }
,            { "P2153", "Gasoline Particulate Filter Temperature Sensor 2 Circuit Performance" }
,            { "P2152", "Gasoline Particulate Filter Temperature Sensor 1 Circuit Performance" }
,            { "P2151", "Gasoline Particulate Filter Inlet Temperature Too High" }
,            { "P2150", "Gasoline Particulate Filter Temperature Too High" }
,            { "P215F", "Gasoline Particulate Filter Ash Overload" }
,            { "P215E", "Gasoline Particulate Filter Soot Overload" }
,            { "P215D", "Gasoline Particulate Filter Regeneration Duration" }
,            { "P215C", "Gasoline Particulate Filter Regeneration Frequency" }
,            { "P2126", "Gasoline Exhaust Temperature Sensor 2 Circuit Low (Bank 1)" }
,            { "P2125", "Gasoline Exhaust Temperature Sensor 2 Circuit High (Bank 1)" }
,            { "P2124", "Gasoline Exhaust Temperature Sensor 2 Circuit Performance (Bank 1)" }
,            { "P2122", "Gasoline Exhaust Temperature Sensor 2 Circuit Low (Bank 1)" }
,            { "P2000", "Gasoline Particulate Filter Too Long Regeneration Time" }
,            { "P1031", "Gasoline Particulate Filter Inlet Temperature Too Low" }
,            { "P1029", "Gasoline Particulate Filter Sensor Plausibility DPF Temperature + DPF Inlet" }
,            { "P2454", "Gasoline Particulate Filter Pressure Sensor 1 - Pressure Sensor 2 Plausibility" }
,            { "P2279", "Gasoline Exhaust Temperature Sensor 1 Circuit Low" }
,            { "P2272", "Gasoline Exhaust Temperature Sensor 1 Circuit Low (Bank 2)" }
,            { "P2271", "Gasoline Exhaust Temperature Sensor 1 Circuit High (Bank 2)" }
,            { "P2265", "Gasoline Exhaust Temperature Sensor 2 Circuit Low (Bank 2)" }
,            { "P2264", "Gasoline Exhaust Temperature Sensor 2 Circuit High (Bank 2)" }
,            { "P2176", "Gasoline Exhaust Temperature Sensor 2 Circuit Performance (Bank 2)" }
,            { "P2273", "Gasoline Exhaust Temperature Sensor 1 Circuit Open (Bank 2)" }
,            { "P2266", "Gasoline Exhaust Temperature Sensor 2 Circuit Open (Bank 2)" }
,            { "P2268", "Gasoline Exhaust Temperature Sensor 2 Circuit Low (Bank 2)" }
,            { "P219B", "Gasoline Particulate Filter Inlet Pressure Sensor Performance" }
,            { "P219A", "Gasoline Particulate Filter Inlet Pressure Too Low" }
,            { "P2199", "Gasoline Particulate Filter Inlet Pressure Too High" }
,            { "P2198", "Gasoline Particulate Filter Filtering Performance" }
,            { "P233D", "Gasoline Particulate Filter Temperature Sensor 2 Circuit Performance" }
,            { "P233C", "Gasoline Particulate Filter Temperature Sensor 1 Circuit Performance" }
,            { "P233B", "Gasoline Particulate Filter Temperature Sensor 1 Too High" }
,            { "P235F", "Gasoline Particulate Filter Ash Overload" }
,            { "P235E", "Gasoline Particulate Filter Soot Overload" }
,            { "P235D", "Gasoline Particulate Filter Regeneration Duration" }
,            { "P235C", "Gasoline Particulate Filter Regeneration Frequency" }
,            { "P2806", "Gasoline Particulate Filter Regeneration Failed Max Over-Temperature in Passive Regeneration" }
,            { "P2805", "Gasoline Particulate Filter Regeneration Failed Max Over-Temperature in Active Regeneration" }
,            { "P2804", "Gasoline Particulate Filter Regeneration Alarm" }
,            { "P2803", "Gasoline Particulate Filter Over Temperature Alarm" }

        };

        /// <summary>
        /// The base() call makes the parent constructor run before this body. By then extraDescs is
        /// already built, since field initializers run first. If the initializer throws, neither
        /// constructor body runs and no object is returned.
        /// </summary>
        public DtcDescProviderEcuMitsubishiTcm() : base()
        {
            // Passes the full table in one call as the last step of construction. extraDescs is
            // private, and this is the only place the class reads it.
            MergeEntries(extraDescs);
        }
    }
}
