/// <summary>
/// Holds the settings shared by the ECM profiles whose logging parameters come from two merged
/// definition files. These cover OBD-standard ids and VIN, seed-key access, checksum Stage3, a Read
/// request kind and a fixed read delay of 225. The subclasses shown supply only names,
/// LoadLogParams and RetryCount, so any value here applies to all of them. The readonly fields are
/// built per instance, and the getters return those same objects on every call.
/// </summary>
internal abstract class MergedFileEcmProfileBase : EcuDefinition {
	public override global::EvbeFen.EcuType EcuType {
		get {
			return global::EvbeFen.EcuType.Ecm;
		}
	}

	public override string FamilyName {
		get {
			return ResourceText.GetString(47733);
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

	public override bool HasCalibrationId {
		get {
			return true;
		}
	}

	public override global::EvbeFen.VinType VinFormat {
		get {
			return global::EvbeFen.VinType.ObdStandard;
		}
	}

	public override TransferOptions MemoryLayout {
		get {
			return memoryLayout;
		}
	}

	/// <summary>
	/// This property is introduced here as virtual rather than as an override, and no subclass
	/// shown replaces the value 2.
	/// </summary>
	public virtual int ProtocolVersion {
		get {
			return 2;
		}
	}

	public override string[] AliasNames {
		get {
			return aliasNames;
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
			return ResourceText.GetString(47722);
		}
	}

	public override TransformOptions KeyProvider {
		get {
			return keyProvider;
		}
	}

	public override int ReadDelay {
		get {
			return 225;
		}
	}

	private readonly TransferOptions memoryLayout = new global::TransferOptions () {
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016u,
		MaxSize = 2024u
	};

	/// <summary>
	/// GetString runs once, when the instance is constructed, unlike the getters that look their
	/// text up on every access.
	/// </summary>
	private readonly string[] aliasNames = new string [1] {
		ResourceText.GetString(47702)
	};

	private readonly ReaderContext accessConfig = new ReaderContext ();

	/// <summary>
	/// These commands have two bytes, unlike the three-byte ones in the other profiles: the prefix
	/// 34 followed by the shared final bytes 63, 62, 65 and 112.
	/// </summary>
	private readonly byte[] probeCommand = new byte [2] {
		34,
		63
	};

	private readonly byte[] readCommand = new byte [2] {
		34,
		62
	};

	private readonly byte[] writeCommand = new byte [2] {
		34,
		65
	};

	private readonly byte[] resetCommand = new byte [2] {
		34,
		112
	};

	/// <summary>
	/// Of the key transforms shown, only this one sets Enabled.
	/// </summary>
	private readonly TransformOptions keyProvider = new TransformOptions () {
		Transform = new ByteTransform (new byte [1] {
			3
		}),
		Enabled = true
	};
}
