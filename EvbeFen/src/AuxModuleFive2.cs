/*
 * Defines one auxiliary module that relies on its base class for everything except its
 * resource-backed names, the Aux type, no seed-key step and a memory layout.
 */
using EvbeFen;

internal class AuxModuleFive2 : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46295);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46277);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Aux;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46258);
        }
    }

    public override bool RequiresSeedKey {
        get {
            return false;
        }
    }

    public override TransferOptions MemoryLayout {
        get {
            return memoryLayout;
        }
    }

    /// <summary>
    /// MaxSize sits 8 above Timeout here (0x7a1 to 0x7a9), the same gap that every TransferOptions
    /// in these definitions keeps.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7a1,
        MaxSize = 0x7a9
    };
}
