using System;

/// <summary>
/// Reads and patches a module's ROM through its protocol session; temporary files go to
/// WorkDirectory. Only what the vehicle session calls is here: the layout of the ROM's image
/// descriptor is not in the code, so reading it is not supported.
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
}
