/*
 * Fixes the names, Aux type and memory layout of one more auxiliary module and disables the
 * seed-key step, leaving all other behaviour to AuxDefinitionBase.
 */
using EvbeFen;

internal class AuxModuleThree2 : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46956);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46941);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Aux;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46925);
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
    /// Timeout 0x7c0 and MaxSize 0x7c8; AuxModuleTwo2 uses 0x7c4 and 0x7cc, so the two layouts
    /// differ only in the low digit.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7c0,
        MaxSize = 0x7c8
    };
}
