using System;
using EvbeFen.Logging;

/// <summary>
/// What was read from a control unit's licence record (RomPatchReader.ReadProfile): whether the unit
/// is unlocked, its key, the features it offers and their settings. The twin of the other generation's
/// ImageDescriptor.
/// </summary>
internal class DeviceProfile
{
    public static readonly DeviceProfile Blank = new DeviceProfile();

    public string Name { get; set; }
    public bool Enabled { get; set; }
    public bool HasCapabilities { get; set; }
    public uint Flags { get; set; }
    public uint Version { get; set; }
    public bool IsValid { get; set; }
    public uint Code { get; set; }
    public byte[] Payload { get; set; }
    public KeyInfo Key { get; set; }
    public FeatureFlags Features { get; set; }
    public ResponseCode[] Permissions { get; set; }
    public FeatureDescriptor[] Extras { get; set; }
    public Dimensions Dimensions { get; set; }
    public CalibrationInfo Calibration { get; set; }
    public ThresholdInfo Thresholds { get; set; }
    public LimitInfo Limits { get; set; }
    public FlagPair FlagPair { get; set; }
    public ChannelSettings[] Channels { get; set; }
    public object[] Blocks { get; set; }
    public CommandSpec[] Entries { get; set; }
    public string[] Labels { get; set; }
    public LogParam[] Logs { get; set; }

    public bool HasCapability(FeatureFlags feature) => (Features & feature) == feature;

    public bool HasPermission(ResponseCode code) => Permissions != null && Array.IndexOf(Permissions, code) >= 0;

    /// <summary>
    /// The licence key the unit holds: null when it holds none.
    /// </summary>
    public class KeyInfo
    {
        public uint Serial { get; set; }
        public DateTime Date { get; set; }
        public int Version { get; set; }
        public string Description { get; set; }
        public uint EcuId { get; set; }
        public uint DealerId { get; set; }
        public uint Checksum { get; set; }
    }

    public class CalibrationInfo { public int Setting { get; set; } public bool SupportsTuning { get; set; } }
    public class ThresholdInfo { public int Level { get; set; } }
    public class LimitInfo { public bool IsActive { get; set; } }
}
