using System;
using Newtonsoft.Json;

namespace EvbeFen.Telemetry.Internal
{
    /// <summary>
    /// This is a general internal format of the events which is sent to the API.
    /// 
    /// For application events ApplicationEvent will be non-null
    /// and will look like class RawAppEvent.
    /// </summary>
    internal class RawEvent
    {
        /// <summary>
        /// Token. API Key to NSA.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Event Type.
        /// </summary>
        public string EventType
        {
            // Set by the constructor; the setter allows it to be replaced before sending.
            get;
            set;
        }

        /// <summary>
        /// Source of event, e.g. "Lansavex", "Eva", "Device", "DrareTo"
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Sequence number, auto allocated on NSA side.
        /// </summary>
        public int? SequenceNumber { get; set; }

        /// <summary>
        /// Client ID, automatically allocated on the NSA side.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Date and Time event occurred, if different from NSA Server's date&time.
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Source of event, e.g. "Eva for Windows", "EVA for Windows"
        /// </summary>
        public string SourceApplication { get; set; }

        /// <summary>
        /// Version of the source application e.g. "2.3.0.1234".
        /// </summary>
        public string SourceVersion { get; set; }

        /// <summary>
        /// Application event.
        /// </summary>
        public RawAppEvent ApplicationEvent { get; set; }

        /// <summary>
        /// Information on the vehicle interface.
        /// </summary>
        public VehicleInterfaceInfo VehicleInterface { get; set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        ///
        /// <param name="eventType">Type of the event.</param>
        public RawEvent(string eventType)
        {
            // Only the event type is set here; Token, Source, Date and the other fields stay null
            // until the caller fills them.
            EventType = eventType;
        }
    }
}
