using System;

/// <summary>
/// Reads and patches a module's ROM through its protocol session; temporary files go to
/// WorkDirectory. Only what the vehicle session and the features call is here: the layout of the
/// ROM's image descriptor and the commands that read and write its tables are not in the code, so
/// they are not supported.
/// </summary>
internal class RomPatcher
{
    public static string WorkDirectory { get; set; }

    readonly EcuDefinition definition;
    readonly ProtocolSession session;

    public RomPatcher(EcuDefinition definition, ProtocolSession session)
    {
        this.definition = definition;
        this.session = session;
    }

    public ImageDescriptor ReadImage()
    {
        throw new NotSupportedException("The ROM image descriptor of " + definition.ShortName + " cannot be read: its layout is not known");
    }

    public KeyBlock ReadCalibrationTable() => throw Unsupported("calibration table");

    public void WriteScaledValue(decimal value, int index) => throw Unsupported("calibration table");

    public float[] ReadFloatArray() => throw Unsupported("value table");

    public void WriteFloatValue(int index, float value) => throw Unsupported("value table");

    public float[] ConvertToFloats(int[] keys) => throw Unsupported("register");

    public void WriteFloatBlock(int key, float value) => throw Unsupported("register");

    public BlockRecord ReadBlockRecord() => throw Unsupported("block record");

    public void SetActive(bool active) => throw Unsupported("block record");

    public DataBlock ReadLaunchTable() => throw Unsupported("launch control table");

    public void WriteLaunchRank(int rank) => throw Unsupported("launch control table");

    public void WriteLaunchValue(decimal value, int position) => throw Unsupported("launch control table");

    public Dimensions ReadMapTable() => throw Unsupported("map table");

    public void WriteMapIndex(int index) => throw Unsupported("map table");

    public FlagPair ReadValetFlags() => throw Unsupported("valet mode flags");

    public void WriteValetMode(bool on) => throw Unsupported("valet mode flags");

    NotSupportedException Unsupported(string what)
    {
        return new NotSupportedException("The " + what + " of " + definition.ShortName + " cannot be read or written: its commands are not known");
    }
}
