/// <summary>
/// Describes an ECM profile that uses a Read request kind, checksum Stage3 and ChunkSender as its
/// protocol type. It supplies a ReaderContext with explicit values, three-byte commands and VIN
/// matching. It overrides neither HasCalibrationId nor VinFormat, so those follow EcuDefinition.
/// Strings are looked up on each property access, while the arrays and the context are built once
/// per instance and returned as shared references.
/// </summary>
internal class LegacyEcmProfile : EcuDefinition {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47685);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47671);
		}
	}

	public override global::EvbeFen.EcuType EcuType {
		get {
			return global::EvbeFen.EcuType.Ecm;
		}
	}

	public override string FamilyName {
		get {
			return ResourceText.GetString(47646);
		}
	}

	public override bool RequiresSeedKey {
		get {
			return true;
		}
	}

	public override global::EvbeFen.CalibrationIdType CalibrationIdFormat {
		get {
			return global::EvbeFen.CalibrationIdType.ObdStandard;
		}
	}

	public override TransferOptions MemoryLayout {
		get {
			return memoryLayout;
		}
	}

	public override bool RequiresVinMatch {
		get {
			return true;
		}
	}

	public override ReaderContext AccessConfig {
		get {
			return accessConfig;
		}
	}

	public override byte[] ProbeCommand {
		get {
			return probeCommand;
		}
	}

	public override byte[] ReadCommand {
		get {
			return readCommand;
		}
	}

	public override byte[] WriteCommand {
		get {
			return writeCommand;
		}
	}

	public override byte[] ResetCommand {
		get {
			return resetCommand;
		}
	}

	public override bool SupportsFlash {
		get {
			return true;
		}
	}

	public override Stage ChecksumScheme {
		get {
			return Stage.Stage3;
		}
	}

	public override bool SupportsDataRead {
		get {
			return true;
		}
	}

	public override RequestKind AccessMode {
		get {
			return RequestKind.Read;
		}
	}

	public override string DefaultLabel {
		get {
			return ResourceText.GetString(47639);
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(48115)).ToLogParams (EcuType, variant);
	}

	public override int RetryCount {
		get {
			return 1572864;
		}
	}

	/// <summary>
	/// Returns a Type object, not an instance of ChunkSender.
	/// </summary>
	public override global::System.Type ProtocolType {
		get {
			return typeof (ChunkSender);
		}
	}

	private readonly TransferOptions memoryLayout = new global::TransferOptions () {
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016u,
		MaxSize = 2024u
	};

	/// <summary>
	/// Offset, Length and Stride are 1 and Count is set to 0 explicitly. The merged-file base
	/// instead uses a ReaderContext with every member at its default.
	/// </summary>
	private readonly ReaderContext accessConfig = new ReaderContext () {
		Offset = 1,
		Length = 1,
		Stride = 1,
		Count = 0
	};

	/// <summary>
	/// Each command is the prefix 34, 63 followed by the shared final bytes 63, 62, 65 and 112, so
	/// the probe command ends 63, 63.
	/// </summary>
	private readonly byte[] probeCommand = new byte [3] {
		34,
		63,
		63
	};

	private readonly byte[] readCommand = new byte [3] {
		34,
		63,
		62
	};

	private readonly byte[] writeCommand = new byte [3] {
		34,
		63,
		65
	};

	private readonly byte[] resetCommand = new byte [3] {
		34,
		63,
		112
	};
}
