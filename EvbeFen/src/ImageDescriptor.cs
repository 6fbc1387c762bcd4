using System;
using EvbeFen.Logging;

/// <summary>
/// What was read from a module's ROM image.
/// </summary>
internal class ImageDescriptor
{
    public static readonly ImageDescriptor Empty = new ImageDescriptor();

    public string Name { get; set; }
    public string[] Labels { get; set; }
    public string[] Names { get; set; }
    public bool IsCompressed { get; set; }
    public int Size { get; set; }
    public byte[] Data { get; set; }
    public ImageHeader Header { get; set; }
    public bool HasPrimaryKey { get; set; }
    /// <summary>
    /// The mask a module entry is matched against.
    /// </summary>
    public uint Checksum { get; set; }
    public ModuleDescriptor[] Entries { get; set; }
    public SignalMask Signals { get; set; }
    public ParameterId[] Parameters { get; set; }
    public LogParam[] LogEntries { get; set; }
    public ProfileSettings[] Settings { get; set; }
    public object[] Records { get; set; }
    /// <summary>
    /// The malfunction indicators the module reports; none until a reading fills them.
    /// </summary>
    public Severity[] Indicators { get; set; } = new Severity[0];
    public TriggerInfo Origin { get; set; }
    public FrameInfo Block { get; set; }
    public EventInfo Layout { get; set; }
    public SignatureInfo Signature { get; set; }
    public TableOptions Options { get; set; }

    public bool IsFlagSet(SignalMask mask) => (Signals & mask) == mask;

    public bool ContainsParameter(ParameterId parameter) => Parameters != null && Array.IndexOf(Parameters, parameter) >= 0;

    public class TriggerInfo { public int TriggerCount { get; set; } }
    public class FrameInfo { public int FrameCount { get; set; } public bool IsExtended { get; set; } }
    public class EventInfo { public int EventCount { get; set; } }
    public class SignatureInfo { public bool IsSupported { get; set; } }
    public class TableOptions { public bool HasMaxima { get; set; } }

    /// <summary>
    /// The header of the image: null when the image has none.
    /// </summary>
    public class ImageHeader
    {
        public uint Checksum { get; set; }
        public DateTime Timestamp { get; set; }
        public uint DongleSerial { get; set; }
        public int Version { get; set; }
        public string Label { get; set; }
    }
}
