/*
 * Abstract base shared by the engine logging profiles. It fixes EcuType to Ecm and sets the
 * identifier pair, command arrays, checksum and protocol choices, parser type, retry count and log
 * frame settings. Subclasses such as CombinedLogProfileB add names, log parameters and a block
 * size. All values are constant; the array and settings fields are created once per instance and
 * returned by reference, so every reader of one instance shares them.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal abstract class EcmProfileBase3 : EcuInfo2
{
    public override EcuType EcuType
    {
        get
        {
            return EcuType.Ecm;
        }
    }

    public override string ModelCode
    {
        get
        {
            return StringTable.GetString(49450);
        }
    }

    public override bool IsDiagnosticOnly
    {
        get
        {
            return true;
        }
    }

    public override CalibrationIdType CalibrationIdFormat
    {
        get
        {
            return CalibrationIdType.ObdStandard;
        }
    }

    public override bool HasCalibrationId
    {
        get
        {
            return true;
        }
    }

    public override VinType VinFormat
    {
        get
        {
            return VinType.ObdStandard;
        }
    }

    /// <summary>
    /// Ignores context and builds a new range each time: request 2016, response 2024 (8 higher).
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 2016U,
            ResponseId = 2024U
        };
    }

    /// <summary>
    /// Among the profiles shown, only this base overrides RetryCount.
    /// </summary>
    public override int RetryCount
    {
        get
        {
            return 2;
        }
    }

    public override string[] AliasNames
    {
        get
        {
            return this.aliasNames;
        }
    }

    public override bool SupportsChecksum
    {
        get
        {
            return true;
        }
    }

    public override ConfigNode ChecksumConfig
    {
        get
        {
            return this.checksumSettings;
        }
    }

    public override byte[] ReadCommandBytes
    {
        get
        {
            return this.readCommandBytes;
        }
    }

    public override byte[] WriteCommandBytes
    {
        get
        {
            return this.writeCommandBytes;
        }
    }

    public override byte[] EraseCommandBytes
    {
        get
        {
            return this.eraseCommandBytes;
        }
    }

    public override byte[] ExecuteCommandBytes
    {
        get
        {
            return this.executeCommandBytes;
        }
    }

    public override bool SupportsDownload
    {
        get
        {
            return true;
        }
    }

    public override ProfileCategory ChecksumMethod
    {
        get
        {
            return ProfileCategory.Engine;
        }
    }

    public override bool SupportsUpload
    {
        get
        {
            return true;
        }
    }

    public override ProtocolType ProtocolKind
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    public override Type ModuleType
    {
        get
        {
            return typeof(SecondaryStringMap);
        }
    }

    /// <summary>
    /// Among the profiles shown, only this base and LogReaderProfileC override LogSettings; only
    /// this one also sets Enabled.
    /// </summary>
    public override ProtocolSettings LogSettings
    {
        get
        {
            return this.logSettings;
        }
    }

    /// <summary>
    /// FlashImageWriter2 here, unlike FlashImageParser in EcmFullProfile and FileUploader in
    /// EcmProfileC2.
    /// </summary>
    public override Type ParserType
    {
        get
        {
            return typeof(FlashImageWriter2);
        }
    }

    /// <summary>
    /// Same 225 as EcmFullProfile; EcmProfileC2 does not override it.
    /// </summary>
    public override int ResponseMarker
    {
        get
        {
            return 225;
        }
    }

    /// <summary>
    /// Built once per instance from StringTable and shared by reference through AliasNames.
    /// </summary>
    private readonly string[] aliasNames = new string[]
    {
        StringTable.GetString(49557)
    };

    /// <summary>
    /// No initializer, so the node keeps whatever its constructor gives, unlike the 1,1,1,0 layout
    /// in EcmFullProfile and EcmProfileC2.
    /// </summary>
    private readonly ConfigNode checksumSettings = new ConfigNode();

    /// <summary>
    /// Two-byte commands: the same first and last bytes as the three-byte arrays of EcmFullProfile
    /// and EcmProfileC2, without their middle 63.
    /// </summary>
    private readonly byte[] readCommandBytes = new byte[]
    {
        34,
        63
    };

    private readonly byte[] writeCommandBytes = new byte[]
    {
        34,
        62
    };

    private readonly byte[] eraseCommandBytes = new byte[]
    {
        34,
        65
    };

    private readonly byte[] executeCommandBytes = new byte[]
    {
        34,
        112
    };

    /// <summary>
    /// The validator receives a one-byte array holding 3. LogReaderProfileC builds the same
    /// validator but leaves Enabled unset.
    /// </summary>
    private readonly ProtocolSettings logSettings = new ProtocolSettings
    {
        Validator = new FrameValidator(new byte[]
        {
            3
        }),
        Enabled = true
    };
}
