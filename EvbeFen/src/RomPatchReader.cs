using System;

/// <summary>
/// Reads a control unit's licence record and feature tables through its protocol handler; what it
/// reads is kept under CacheRoot. Only what the vehicle session and the feature sessions call is here: the commands and layout
/// of the record are not in the code, so reading it is not supported.
/// </summary>
internal class RomPatchReader
{
    public static string CacheRoot { get; set; }

    readonly EcuInfo2 ecu;
    readonly ProtocolHandler2 handler;

    public RomPatchReader(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        this.ecu = ecu;
        this.handler = handler;
    }

    public DeviceProfile ReadProfile() => throw Unsupported("licence record");

    public string ReadMapName() => throw Unsupported("map name");

    // The feature tables the sessions read and write.
    public FlagPair ReadFeatureSwitch() => throw Unsupported("feature switch");

    public void WriteFeatureSwitch(bool enabled) => throw Unsupported("feature switch");

    public StatusFlags ReadStatusFlags() => throw Unsupported("status flags");

    public void WriteStatusFlag(bool enabled) => throw Unsupported("status flags");

    public KeyBlock ReadValueTable() => throw Unsupported("value table");

    public void WriteScaledValue(decimal value, int index) => throw Unsupported("value table");

    public Dimensions GetMapSize() => throw Unsupported("map table");

    public void SetWidth(int index) => throw Unsupported("map table");

    public CalibrationData ReadCalibration() => throw Unsupported("calibration table");

    public void WriteCalibrationIndex(int index) => throw Unsupported("calibration table");

    public void WriteCalibrationValue(decimal value, int index) => throw Unsupported("calibration table");

    public uint[] ReadValues(int count) => throw Unsupported("option values");

    public void ResetValue(byte channel) => throw Unsupported("option values");

    public bool ReadSwitchState() => throw Unsupported("switch state");

    public void WriteSwitchState(bool enabled) => throw Unsupported("switch state");

    public float[] ReadChannelValues() => throw Unsupported("custom input channels");

    public void WriteChannelValue(int index, float value) => throw Unsupported("custom input channels");

    public System.Collections.Generic.IReadOnlyDictionary<int, float> ReadTableValues(FeatureDescriptor feature, uint page) => throw Unsupported("feature table");

    public void WriteTableValue(int ordinal, float value) => throw Unsupported("feature table");

    NotSupportedException Unsupported(string what)
    {
        return new NotSupportedException("The " + what + " of " + ecu.Name + " cannot be read: its commands are not known");
    }
}
