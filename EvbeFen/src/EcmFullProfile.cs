/*
 * Full engine profile derived straight from EcuInfo2 rather than EcmProfileBase3, so it restates
 * most of that base's values with its own choices. These are three-byte command arrays, a checksum
 * node with three sides set to 1, FlashImageParser as parser and SecondaryStringTable as module
 * type. It leaves RetryCount, AliasNames and LogSettings to EcuInfo2. Every value is constant; the
 * readonly fields are built once per instance and returned by reference, and log parameters come
 * from one XML file loaded on each call.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal class EcmFullProfile : EcuInfo2
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(53149);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(53186);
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
            return StringTable.GetString(52807);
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
    /// Same identifier pair as EcmProfileBase3 and EcmProfileC2 (request 2016, response 2024);
    /// context is not read.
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
    /// Returns the field itself, so edits by a caller reach every later reader of this instance.
    /// </summary>
    public override ConfigNode ChecksumConfig
    {
        get
        {
            return this.checksumSettings;
        }
    }

    /// <summary>
    /// The four command arrays share the leading bytes 34, 63 and differ only in the last byte.
    /// EcmProfileBase3 uses the same first and last bytes without the middle 63.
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

    /// <summary>
    /// SecondaryStringTable here, whereas EcmProfileBase3 and EcmProfileC2 return
    /// SecondaryStringMap.
    /// </summary>
    public override Type ModuleType
    {
        get
        {
            return typeof(SecondaryStringTable);
        }
    }

    /// <summary>
    /// Loads the file anew on each call and passes EcuType Ecm and the key to ToLogParams.
    /// </summary>
    public override LogParam[] GetLogParams(string key)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(52800)).ToLogParams(this.EcuType, key);
    }

    /// <summary>
    /// 1310720 bytes, that is 1.25 × 1048576.
    /// </summary>
    public override int MaxBlockSize
    {
        get
        {
            return 1310720;
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(FlashImageParser);
        }
    }

    public override int ResponseMarker
    {
        get
        {
            return 225;
        }
    }

    /// <summary>
    /// Left, Top and Right are 1 and Bottom is 0. EcmProfileBase3 instead uses a ConfigNode with no
    /// initializer.
    /// </summary>
    private readonly ConfigNode checksumSettings = new ConfigNode
    {
        Left = 1,
        Top = 1,
        Right = 1,
        Bottom = 0
    };

    /// <summary>
    /// Handed out by reference through ReadCommandBytes, so a caller that edits it changes what
    /// every later reader gets.
    /// </summary>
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
