using System;
using EvbeFen.Telemetry.Internal;
using Newtonsoft.Json;

namespace EvbeFen.Telemetry
{
    /// <summary>
    /// Describes the connected vehicle interface; every field is a string and may be left null.
    /// </summary>
    internal class VehicleInterfaceInfo
    {
        /// <summary>
        /// Serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Boot version.
        /// </summary>
        public string BootVersion { get; set; }

        /// <summary>
        /// Bluetooth firmware version.
        /// </summary>
        public string BluetoothVersion { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description { get; set; }
    }
}
