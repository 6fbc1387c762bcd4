/*
 * Another auxiliary module definition: it inherits flash, reading, access mode, checksum scheme
 * and segment map from AuxDefinitionBase. It fixes only its names, the Aux type, a seed-key flag
 * of false and its transfer options.
 */
using EvbeFen;

internal class AuxModuleFour2 : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46324);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46306);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Aux;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46291);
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
    /// Timeout 0x756 and MaxSize 0x75e keep the same gap of 8 as the other modules' layouts.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x756,
        MaxSize = 0x75e
    };
}
