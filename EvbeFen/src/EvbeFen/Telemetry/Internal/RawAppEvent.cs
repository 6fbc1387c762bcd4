using Newtonsoft.Json;

namespace EvbeFen.Telemetry.Internal
{
    /// <summary>
    /// Application part of a RawEvent.
    /// </summary>
    internal class RawAppEvent
    {
        /// <summary>
        /// Vin number.
        /// </summary>
        public string Vin { get; set; }

        /// <summary>
        /// Raceram version of the log.
        /// </summary>
        public int? RaceromVersion { get; set; }

        /// <summary>
        /// Previous raceram version of the log.
        /// </summary>
        public int? PreviousRaceromVersion { get; set; }

        /// <summary>
        /// Rom hash.
        /// </summary>
        public string RomHash { get; set; }

        /// <summary>
        /// Licenses used just now.
        /// Should never be negative.
        /// </summary>
        public int? LicensesUsed { get; set; }

        /// <summary>
        /// Licences registered in ECU BEFORE an license attempt.
        /// Can be negative if never obtained licenses or retrieved.
        /// </summary>
        public int? LicensesBefore { get; set; }

        /// <summary>
        /// Registered licenses AFTER a license attempt.
        /// Should never be negative.
        /// </summary>
        public int? LicensesAfter { get; set; }

        /// <summary>
        /// Calibration ID.
        /// </summary>
        public string CalId { get; set; }

        /// <summary>
        /// Calibration ID before the event.
        /// </summary>
        public string PreviousCalId { get; set; }

        /// <summary>
        /// Class name for model.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Softgroup.
        /// </summary>
        public string SoftGroup { get; set; }

        /// <summary>
        /// General purpose message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Filename to be used.
        /// </summary>
        public string Filename { get; set; }


        /// <summary>
        /// ECU Name, e.g. ZP210S.
        /// </summary>
        public string EcuName { get; set; }

        /// <summary>
        /// Vehicle Name, e.g. Porsche 911 (G-Series) 
        /// </summary>
        public string VehicleName { get; set; }
    }
}
