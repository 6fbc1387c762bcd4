/*
 * Auxiliary module definition built on AuxDefinitionBase. Like its siblings it turns off the
 * seed-key requirement and sets only its names, its type and a transfer layout.
 */
using EvbeFen;

internal class AuxModuleTwo2 : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(47020);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(47005);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Aux;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46989);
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
    /// The range 0x7c4 to 0x7cc keeps the gap of 8 between Timeout and MaxSize that every layout
    /// here has.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7c4,
        MaxSize = 0x7cc
    };
}
