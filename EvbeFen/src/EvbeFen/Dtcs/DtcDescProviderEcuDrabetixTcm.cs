/*
 * Adds a transmission unit's codes to the base engine provider. A private table of code-to-text
 * pairs is built as a field and merged in by the constructor, the same way as in the other
 * providers here.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Adds descriptions for a Drabetix transmission control module. It still derives from the engine
    /// provider, so the base entries are included too.
    /// </summary>
    class DtcDescProviderEcuDrabetixTcm : DtcDescProviderEcu
    {
        /// <summary>
        /// Keys must be unique or the initializer throws and no instance is created, but texts may
        /// repeat. P0905 and P08F7 both map to "Range/ Performance", and P1775 and P1776 share one
        /// text. P1610 also appears in the Drabetix ECM table with different wording, and each
        /// class keeps its own. The escape in the P17A0 text puts that character into the value as
        /// written, and it is passed on unchanged.
        /// </summary>
        private Dictionary<string, string> extraDescs = new Dictionary<string, string>
        {
            { "P0905", "Range/ Performance" }
,            { "P0904", "Gate Select Position Sensor B Circuit High" }
,            { "P0900", "Clutch Actuator/ Solenoid/ Coil A Malfunction (Open or Short)" }
,            { "P090A", "Clutch Actuator B Control Circuit High" }
,            { "P0709", "Transmission Fluid Temperature Sensor A Circuit High" }
,            { "P0708", "Transmission Fluid Temperature Sensor A Circuit Low" }
,            { "P0707", "Input Speed Sensor A Circuit" }
,            { "P08F7", "Range/ Performance" }
,            { "P08F6", "Gate Select Position Sensor A Circuit High" }
,            { "P08F5", "Clutch Actuator A Control Circuit Low" }
,            { "P16C2", "Spiral Cable Lost Communications" }
,            { "P1610", "Control Module Internal Malfunction (Random Access Memory [RAM])" }
,            { "P1607", "Control Module Internal Malfunction" }
,            { "P17DC", "Speed Sensor Inconsistency-Level 4" }
,            { "P1785", "Idling Stop Request - Short Circuit to VBAO" }
,            { "P1784", "Idling Stop Request - Short Circuit to GND" }
,            { "P1783", "DC-DC Converter Regulator Output Voltage Too High" }
,            { "P1782", "Accelerator Pedal Position (APP) Sensor 1&2 and Throttle Position (TP)" }
,            { "P1775", "Shift Solenoid D Stuck Closed (Bank#1/Bank#2)" }
,            { "P1745", "Gear Ratio" }
,            { "P17A1", "Torque Reduction Signal" }
,            { "P17A0", "TCM \u0096 EngineTorque Relationship" }
,            { "P179A", "Starter Relay Circuit Short Circuit to Battery" }
,            { "P1791", "Audible Alarm Control Circuit Open" }
,            { "P1790", "Cruise Control Switch Integration" }
,            { "P1776", "Shift Solenoid D Stuck Closed (Bank#1/Bank#2)" }
,            { "P1743", "Solenoid B - Over Temperature Condition Detected" }
,            { "P17B0", "Cruise Control Speed Indicator Circuit [Low] Short Circuit to GND" }
,            { "P079E", "Torque Converter Clutch Solenoid A Circuit Electrical (Bank #1)" }
,            { "P078F", "Shift Solenoid C Performance (Bank 1)" }
,            { "P0742", "Torque Converter Clutch System Stuck on (Bank#1)" }
,            { "P0603", "Internal Control Module Keep Alive Memory (KAM) Error" }
,            { "P211B", "Uneven Wear of Slip" }
,            { "P0778", "Pressure Control Solenoid B Electric" }
,            { "P0777", "Pressure Control Solenoid A Electric" }
,            { "P06A7", "Solenoid A Resistance Low" }
,            { "P06A5", "Solenoid A Resistance High" }
,            { "P179B", "Starter Relay Circuit Short to Battery" }
,            { "P15B0", "Communication Error From ECM" }
,            { "P0883", "Communication Error From Combination Meter" }
,            { "P166F", "AMT Actuator Communication T/A#2 AMT Status Signal" }
,            { "P166B", "Communication With Mtr A-1 Driver" }
,            { "P2872", "Throttle Control Motor Relay Circuit" }

        };

        /// <summary>
        /// base() runs the parent constructor first, after this class's field initializer has
        /// already filled extraDescs.
        /// </summary>
        public DtcDescProviderEcuDrabetixTcm() : base()
        {
            // Hands the table to the base class once per instance. extraDescs is private, so this
            // call is the only way its entries leave the class.
            MergeEntries(extraDescs);
        }
    }
}
