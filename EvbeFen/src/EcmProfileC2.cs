/*
 * Engine profile built on EcuInfo2 whose values nearly match EcmFullProfile: same identifier pair,
 * command arrays and checksum layout. It does not override HasCalibrationId, VinFormat or
 * ResponseMarker. It uses SecondaryStringMap, FileUploader as parser and a 1572864-byte block
 * limit, and loads log parameters from its own XML file. All members are constant, and the
 * per-instance fields are returned by reference.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal class EcmProfileC2 : EcuInfo2
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(49587);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(49661);
        }
    }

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
            return StringTable.GetString(49228);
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

    /// <summary>
    /// Context is not used: request 2016, response 2024.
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

    public override bool SupportsChecksum
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The 1,1,1,0 node below is returned by reference, so changes a caller makes reach later
    /// readers.
    /// </summary>
    public override ConfigNode ChecksumConfig
    {
        get
        {
            return this.checksumSettings;
        }
    }

    /// <summary>
    /// Same bytes as EcmFullProfile: a shared 34, 63 prefix and a distinct final byte per command.
    /// </summary>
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
    /// Reads the XML file afresh on each call and hands EcuType Ecm and the key to ToLogParams.
    /// </summary>
    public override LogParam[] GetLogParams(string key)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(49264)).ToLogParams(this.EcuType, key);
    }

    /// <summary>
    /// 1572864 bytes, that is 1.5 × 1048576.
    /// </summary>
    public override int MaxBlockSize
    {
        get
        {
            return 1572864;
        }
    }

    /// <summary>
    /// FileUploader, where EcmFullProfile uses FlashImageParser.
    /// </summary>
    public override Type ParserType
    {
        get
        {
            return typeof(FileUploader);
        }
    }

    private readonly ConfigNode checksumSettings = new ConfigNode
    {
        Left = 1,
        Top = 1,
        Right = 1,
        Bottom = 0
    };

    private readonly byte[] readCommandBytes = new byte[]
    {
        34,
        63,
        63
    };

    private readonly byte[] writeCommandBytes = new byte[]
    {
        34,
        63,
        62
    };

    private readonly byte[] eraseCommandBytes = new byte[]
    {
        34,
        63,
        65
    };

    private readonly byte[] executeCommandBytes = new byte[]
    {
        34,
        63,
        112
    };
}
