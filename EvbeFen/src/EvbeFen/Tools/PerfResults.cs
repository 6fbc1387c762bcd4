/*
 * Holds one set of integer acceleration times, end-of-distance speeds and a top speed, and IsEmpty
 * reports whether any of them has been set to a non-zero value.
 */
using System.Windows;

namespace EvbeFen.Tools
{
    public class PerfResults
    {
        public int Time0To30mph { get; set; }
        public int Time0To60mph { get; set; }
        public int Time0To100mph { get; set; }
        /// <summary>
        /// Unlike most of the times here, this and the two kph splits below measure between two
        /// speeds rather than from standstill.
        /// </summary>
        public int Time60To130mph { get; set; }
        public int Time0ToQuarterMile { get; set; }
        public int Time0ToHalfMile { get; set; }
        public int Time0To100kph { get; set; }
        public int Time0To200kph { get; set; }
        public int Time0To300kph { get; set; }
        public int Time100To200kph { get; set; }
        public int Time200To300kph { get; set; }
        public int Time0To400m { get; set; }
        /// <summary>
        /// These three are speeds recorded at the end of a set distance, not times.
        /// </summary>
        public int SpeedAtQuarterMileEnd { get; set; }
        public int SpeedAtHalfMileEnd { get; set; }
        public int SpeedAt400MetersEnd { get; set; }
        public int SpeedMax { get; set; } = 0;

        /// <summary>
        /// A freshly constructed instance reports true, since every int property starts at zero;
        /// negative values count as set.
        /// </summary>
        public bool IsEmpty
        {
            //empty if every time and speed is zero
            get {
                
                if (Time0To30mph != 0) { return false; }
                if (Time0To60mph != 0) { return false; }
                if (Time0To100mph != 0) { return false; }
                if (Time60To130mph != 0) { return false; }
                if (Time0ToQuarterMile != 0) { return false; }
                if (Time0ToHalfMile != 0) { return false; }
                if (Time0To100kph != 0) { return false; }
                if (Time0To200kph != 0) { return false; }
                if (Time0To300kph != 0) { return false; }
                if (Time100To200kph != 0) { return false; }
                if (Time200To300kph != 0) { return false; }
                if (Time0To400m != 0) { return false; }
                if (SpeedAtQuarterMileEnd != 0) { return false; }
                if (SpeedAtHalfMileEnd != 0) { return false; }
                if (SpeedAt400MetersEnd != 0) { return false; }
                if (SpeedMax != 0) { return false; }
                // Reached only after all sixteen properties have been checked and found zero.
                return true;
            }
        }
    }
}
