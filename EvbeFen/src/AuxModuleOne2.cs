/*
 * Auxiliary module definition whose display name, short name, family name and memory layout are
 * its only distinguishing values. Everything else, including Stage9 checksums and write access,
 * comes from AuxDefinitionBase.
 */
using EvbeFen;

internal class AuxModuleOne2 : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46616);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46601);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Aux;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(47097);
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
    /// Built once per instance and returned as is by MemoryLayout; 0x780 and 0x788 differ by 8.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x780,
        MaxSize = 0x788
    };
}
