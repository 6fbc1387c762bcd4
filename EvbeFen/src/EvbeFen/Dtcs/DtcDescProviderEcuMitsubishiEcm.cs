/*
 * Supplies an engine unit's codes, mostly for catalyst temperature, intake air density and oxygen
 * sensor circuits, on top of the base engine provider. The table is a private instance field,
 * built before any constructor body runs. The constructor hands it to MergeEntries once the base
 * constructor has finished.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Nothing here is static, so each instance builds and merges a separate dictionary.
    /// </summary>
    class DtcDescProviderEcuMitsubishiEcm : DtcDescProviderEcu
    {
        /// <summary>
        /// This dictionary's default comparer matches keys as exact ordinal, case-sensitive
        /// strings, so "p0420" is not the same key as "P0420". Neighbouring codes often differ only
        /// in circuit state. For example, P2239, P2238 and P2237 read Open, Low and High for the
        /// central intake air density sensor, and P2482, P2481 and P2480 follow the same order for
        /// the other one. P2198 here is a catalyst temperature text, while the Mitsubishi TCM table
        /// maps the same key to a particulate filter text. The provider chosen for the unit decides
        /// which one is shown.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P0201", "Injector Circuit #1" }
,            { "P0424", "Catalyst Temperature Sensor, Central Suction Circuit Low" }
,            { "P0423", "Catalyst Temperature Sensor, Central Suction Circuit High" }
,            { "P0421", "Catalyst Temperature Sensor, Central Suction Performance" }
,            { "P0420", "Catalyst Temperature Sensor, Central Suction Circuit" }
,            { "P0067", "Intake Air Density Sensor, Central Suction Circuit Low" }
,            { "P0066", "Intake Air Density Sensor, Central Suction Circuit High" }
,            { "P043A", "Catalyst Temperature Sensor, Suction Circuit Low" }
,            { "P0439", "Catalyst Temperature Sensor, Suction Circuit High" }
,            { "P004D", "Exhaust Gas Recirculation Exhaust Pressure Sensor Circuit Low" }
,            { "P004C", "Exhaust Gas Recirculation Exhaust Pressure Sensor Circuit High" }
,            { "P1030", "Pre-Turbo Gas Oxygen Sensor, Circuit Performance" }
,            { "P1035", "Rear-Turbo Gas Oxygen Sensor, Circuit Low" }
,            { "P1032", "Rear-Turbo Gas Oxygen Sensor, Circuit" }
,            { "P1034", "Rear-Turbo Gas Oxygen Sensor, Heater Circuit Low" }
,            { "P1033", "Rear-Turbo Gas Oxygen Sensor, Heater Circuit High" }
,            { "P2263", "Turbocharger Boost System Performance, Boost Not Reached" }
,            { "P2239", "Intake Air Density Sensor, Central Suction Circuit Open" }
,            { "P2238", "Intake Air Density Sensor, Central Suction Circuit Low" }
,            { "P2237", "Intake Air Density Sensor, Central Suction Circuit High" }
,            { "P223B", "Catalyst Temperature Sensor, Central Suction Circuit Open" }
,            { "P228A", "Catalyst Temperature Sensor, Central Suction Circuit High" }
,            { "P2287", "Catalyst Temperature Sensor, Central Suction Circuit Low" }
,            { "P2286", "Catalyst Temperature Sensor, Central Suction Circuit Open" }
,            { "P2285", "Catalyst Temperature Sensor, 1 Circuit High" }
,            { "P2284", "Catalyst Temperature Sensor, 1 Circuit Low" }
,            { "P2283", "Catalyst Temperature Sensor, 1 Circuit Open" }
,            { "P2482", "Intake Air Density Sensor, Suction Circuit Open" }
,            { "P2481", "Intake Air Density Sensor, Suction Circuit Low" }
,            { "P2480", "Intake Air Density Sensor, Suction Circuit High" }
,            { "P2198", "Catalyst Temperature Sensor, Suction Circuit Low" }
,            { "P2197", "Catalyst Temperature Sensor, Suction Circuit High" }
,            { "P2196", "Catalyst Temperature Sensor, Suction Circuit Open" }
,            { "P2195", "Catalyst Temperature Sensor, Exhaust Circuit High" }
,            { "P2194", "Catalyst Temperature Sensor, Exhaust Circuit Low" }
,            { "P2193", "Catalyst Temperature Sensor, Exhaust Circuit Open" }
,            { "P2037", "Gas Oxygen Sensor Control Behind 3-Way Catalytic Converter 1 Circuit Low" }
,            { "P2036", "Gas Oxygen Sensor Control Behind 3-Way Catalytic Converter 1 Circuit High" }
,            { "P2035", "Gas Oxygen Sensor Signal Behind 3-Way Catalytic Converter 1 Circuit Low Voltage" }
,            { "P2034", "Gas Oxygen Sensor Signal Behind 3-Way Catalytic Converter 1 Circuit High Voltage" }
,            { "P2033", "Gas Oxygen Sensor Signal Behind 3-Way Catalytic Converter 1 Circuit" }
,            { "P2031", "Gas Oxygen Sensor Control Behind 3-Way Catalytic Converter 1 Circuit Open" }
,            { "P2030", "Gas Oxygen Sensor Control Behind 3-Way Catalytic Converter 1 Circuit" }
,            { "P2028", "Gas Oxygen Sensor Signal Behind 3-Way Catalytic Converter 1 Circuit Open" }
,            { "P2027", "Gas Oxygen Sensor Signal Behind 3-Way Catalytic Converter 1 Circuit" }
,            { "P2026", "Gas Oxygen Sensor Control Ahead 3-Way Catalytic Converter 1 Circuit Low" }
,            { "P2025", "Gas Oxygen Sensor Control Ahead 3-Way Catalytic Converter 1 Circuit High" }
,            { "P2024", "Gas Oxygen Sensor Signal Ahead 3-Way Catalytic Converter 1 Circuit Low Voltage" }
,            { "P2023", "Gas Oxygen Sensor Signal Ahead 3-Way Catalytic Converter 1 Circuit High Voltage" }
,            { "P2022", "Gas Oxygen Sensor Signal Ahead 3-Way Catalytic Converter 1 Circuit" }
,            { "P2020", "Gas Oxygen Sensor Control Ahead 3-Way Catalytic Converter 1 Circuit Open" }
,            { "P2019", "Gas Oxygen Sensor Control Ahead 3-Way Catalytic Converter 1 Circuit" }
,            { "P2017", "Gas Oxygen Sensor Signal Ahead 3-Way Catalytic Converter 1 Circuit Open" }
,            { "P2016", "Gas Oxygen Sensor Signal Ahead 3-Way Catalytic Converter 1 Circuit" }

        };

        /// <summary>
        /// base() runs the parent constructor first. extraDescs has already been filled by then,
        /// because C# runs field initializers before the base constructor call.
        /// </summary>
        public DtcDescProviderEcuMitsubishiEcm() : base()
        {
            // The merge is the last step of construction, so it has completed for every instance
            // that new returns. A repeated key in the table stops construction before this line is
            // reached.
            MergeEntries(extraDescs);
        }
    }
}
