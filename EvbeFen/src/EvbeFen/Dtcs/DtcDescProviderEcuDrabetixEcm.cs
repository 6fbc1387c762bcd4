/*
 * Extends the base engine provider with descriptions for one engine unit. A private dictionary
 * maps five-character codes such as P0300 to display text, and the constructor passes it to
 * MergeEntries on the base class. C# runs field initializers before the base constructor, so the
 * table is fully built before base() or the merge call can see it. Nothing here is static, so
 * every instance builds its own dictionary and performs its own merge. The same pattern repeats in
 * the other provider classes here, which differ only in their tables.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Adds descriptions for a Drabetix engine control module on top of the base engine provider.
    /// </summary>
    class DtcDescProviderEcuDrabetixEcm : DtcDescProviderEcu
    {
        /// <summary>
        /// This table gives its own text for codes that also appear in the Mazda MX-5 table, P0107,
        /// and the Drabetix TCM table, P1610. Each class owns its dictionary, so the text shown
        /// follows the provider chosen for the unit. Keys mix digits and hex letters, for example
        /// P02FF and P015C, and must stay unique within this list. A duplicate makes the
        /// initializer throw, and no instance can be created. Descriptions are shown as written, so
        /// any character placed in a value, including non-ASCII ones, reaches the display
        /// unchanged. Entries are not sorted, and lookup does not depend on their order.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P0222", "Throttle Position A Sensor Circuit - Range / Performance" }
,            { "P0554", "Oil Pressure Sensor A Circuit Malfunction" }
,            { "P1130", "Long Term Fuel Trim Additive" }
,            { "P3007", "Ignition Coil Secondary Voltage - Plausibility" }
,            { "P0300", "Multiple Cylinder Misfire" }
,            { "P0235", "Boost Sensor B Circuit" }
,            { "P102E", "CANbus Failure" }
,            { "P2096", "Post Catalyst Fuel Trim, System too Low B1" }
,            { "P0101", "Mass or Volume Air Flow Circuit Range/Performance" }
,            { "P3004", "EGR Valve B2 Circuit" }
,            { "P003E", "Turbo Overboost Condition" }
,            { "P010A", "Mass or Volume Air Flow Circuit High Input" }
,            { "P010B", "Mass or Volume Air Flow 'A' Circuit High Input" }
,            { "P0232", "Intake Manifold Runner Control Circuit High Input" }
,            { "P0068", "Intake Air Temperature - Manifold Absolute Pressure/Mass Airflow Correlation" }
,            { "P2299", "Brake Pedal Position Too Low" }
,            { "P2563", "Turbocharger B Boost Control Solenoid Valve" }
,            { "P014C", "Throttle Position Sensor A" }
,            { "P02C0", "Common Rail Fuel Injection Pressure Regulator Circuit Open" }
,            { "P1220", "Injector Control Pressure Too Low" }
,            { "P0107", "Boost Pressure Sensor A Circuit Low" }
,            { "P0106", "Boost Pressure Sensor A Circuit" }
,            { "P1217", "Engine Over Temperature Conditions" }
,            { "P01EB", "Fuel Control Solenoid Valve B-Side Stuck OFF" }
,            { "P02C7", "Common Rail Desired Fuel Injection Rail Pressure Too Low" }
,            { "P0295", "Cylinder Pressure Sensor 2-Signal Missing" }
,            { "P002C", "Canister Purge Valve Control Solenoid Circuit" }
,            { "P0266", "Cylinder 2 Injector Circuit" }
,            { "P026B", "Cylinder 5 Injector Circuit" }
,            { "P050A", "Cold Start Idle Control System Performance Circuit" }
,            { "P007C", "วIntake Manifold Pressure Low" }
,            { "P007B", "Intake Manifold Pressure" }
,            { "P007A", "Intake Manifold Pressure High" }
,            { "P0079", "Intake Manifold Pressure Low" }
,            { "P2630", "Turbocharger/Supercharger 'A' Turbocharger Shaft Speed Sensor Circuit Intermittent" }
,            { "P1620", "Temperature of ECM Out of Range" }
,            { "P0047", "Turbocharger A Boost Control Solenoid Valve Control Out of Range" }
,            { "P0046", "Boost Control Circuit" }
,            { "P1240", "Injection Pressure Regulator ECV Stuck ON" }
,            { "P021C", "Cylinder 1 Injector Circuit Low Input" }
,            { "P2138", "Throttle Position Sensor - Unstable Performance" }
,            { "P1423", "Secondary Air Ejector System -Low Flow A" }
,            { "P15B7", "Thermostat-Malfunction" }
,            { "P01A8", "Target Engine Oil Pressure Too Low" }
,            { "P020B", "Cylinder 7 Injector Circuit Low Input" }
,            { "P0219", "Engine Speed Too High" }
,            { "P0545", "Exhaust Gas Temperature Sensor 1 Low to High" }
,            { "P0234", "Turbocharger Overboost Condition" }
,            { "P1553", "Throttle Control Motor Relay" }
,            { "P0550", "Power Steering Pump" }
,            { "P0452", "Fuel Level Sensor Circuit" }
,            { "P0528", "Fan Speed Sensor Malfunction" }
,            { "P0451", "Fuel Tank Pressure Sensor -System Performance" }
,            { "P2097", "Post Catalyst F/Over Condition Fuel Trim, System High Bank 1" }
,            { "P02FF", "Cylinder #8 Fuel Injector Solenoid Stuck" }
,            { "P02FE", "Cylinder #7 Fuel Injector Solenoid Stuck" }
,            { "P1623", "Mil Illumination" }
,            { "P02F8", "Cylinder #5 Fuel Injector Solenoid Stuck" }
,            { "P1610", "Lost Communication With The MIL" }
,            { "P0104", "Canister Purge Valve Stuck Opened" }
,            { "P02FC", "Cylinder #6 Fuel Injector Solenoid Stuck" }
,            { "P15B1", "Coolant Heat Exchanger Malfunction" }
,            { "P02F4", "Cylinder #3 Fuel Injector Solenoid Valve Stuck" }
,            { "P02F7", "Cylinder #4 Fuel Injector Solenoid Valve Stuck" }
,            { "P02F1", "Cylinder #2 Fuel Injector Solenoid Valve Stuck" }
,            { "P02F2", "Cylinder #1 Fuel Injector Solenoid Valve Stuck" }
,            { "P006A", "A/F Sensor 1 A Circuit Slow Response" }
,            { "P1212", "Fuel Pump Solenoid Fuel Leak Open" }
,            { "P0609", "CNG Fuel Cut 2 Solenoid Valve Short-Circuited" }
,            { "P120E", "Fuel Supply Pump Brush Stuck" }
,            { "P120D", "Fuel Density Learning Value Too Low" }
,            { "P0016", "Crankshaft Position-Camshaft Position Correlation" }
,            { "P005F", "A/F Sensor 1 B" }
,            { "P005E", "A/F Sensor 1 B Open Circuit" }
,            { "P2627", "Pump Cam Position" }
,            { "P004E", "Purge Flow Malfunction" }
,            { "P15B4", "A/C Evaporator Fan Control Circuit" }
,            { "P0242", "Boost Control Sensor (wastegate) Circuit Range/Performance" }
,            { "P1712", "TCM Line Voltage High" }
,            { "P1218", "After Treatment Fuel Pressure Too High" }
,            { "P02EC", "Cylinder #6 Fuel Injector Solenoid Short-Circuit" }
,            { "P02E9", "Cylinder #3 Fuel Injector Short-Circuit" }
,            { "P02E8", "Cylinder #8 Fuel Injector Short-Circuit" }
,            { "P02E7", "Cylinder #7 Fuel Injector Short-Circuit" }
,            { "P101B", "Fuel Gauge Sensor Circuit-High Input" }
,            { "P015C", "A/F Sensor 1 B Open Circuit-ECM" }
,            { "P02D0", "Cylinder #2 Fuel Injector Short-Circuit" }
,            { "P02CF", "Cylinder #1 Fuel Injector Short-Circuit" }
,            { "P004B", "Reference Voltage B Circuit" }
,            { "P2504", "Electric Load Signal Circuit Range/Performance" }
,            { "P2447", "Secondary Air Injection System Bank 2" }
,            { "P015A", "A/F Sensor 1 A Open Circuit- ECM" }
,            { "P0033", "A Turbocharger Boost Control Solenoid Valve Circuit" }
,            { "P0036", "Oxygen Sensor Heater B2 S1" }
,            { "P1111", "Fuel Rail Pressure Fuel Level Sensor 1 Circuit" }
,            { "P01B7", "Overheat Condition Detected" }
,            { "P01B4", "Egine Torque Monitor Chip Failure" }
,            { "P101D", "ECM Own Diagnostic Failed" }
,            { "P101C", "ECM Injector Control Failed" }
,            { "P101A", "ECM Compressor Control Failed" }
,            { "P1019", "ECM Fan Control Failed" }
,            { "P1018", "Cruise Control Wire Line Failed" }
,            { "P1017", "ECM Cylinder Control Failed" }
,            { "P121A", "Fuel Filter Clogged" }
,            { "P0462", "Fuel Level Sensor Circuit Intermittent High Input" }
,            { "P0461", "Fuel Level Sensor Circuit Range/Performance" }
,            { "P1119", "Fuel Rail Pressure Too Low" }
,            { "P1118", "Fuel Rail Pressure Too High" }
,            { "P15B2", "Water Flow Control Valve OFF" }
,            { "P0501", "Output Shaft Speed Sensor (ESP) Circuit Range/Performance" }
,            { "P0500", "Vehicle Speed Sensor Circuit Malfunction" }
,            { "P0102", "Mass Air Flow Sensor 'A' Circuit Low Input" }

        };

        /// <summary>
        /// The explicit base() targets the parameterless DtcDescProviderEcu constructor, which runs
        /// before this body, so whatever the parent sets up is in place when MergeEntries is
        /// called. The language fixes the order of the three steps: the extraDescs initializer runs
        /// first, then the base constructor, then this body. A failure in the initializer stops
        /// construction before the parent runs at all. A failure in the parent or in the merge
        /// means the new expression throws, so a caller never receives a partly merged instance.
        /// </summary>
        public DtcDescProviderEcuDrabetixEcm() : base()
        {
            // Hands over the whole table in a single call, once per instance. extraDescs is
            // private and read nowhere else in this class, so this argument is the only way its
            // entries reach the base class. Because the call is the last step of the constructor,
            // any code holding an instance of this class sees it after the merge has run. No
            // comparer is given to this dictionary, so its keys compare ordinally and
            // case-sensitively, and P02FF and p02ff would be distinct keys within this table.
            MergeEntries(extraDescs);
        }
    }
}
