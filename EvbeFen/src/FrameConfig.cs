/// <summary>
/// Holds one set of mutable frame settings: two ProtocolInterpreter references, several masks, a
/// flag and a few bytes, with fixed defaults for the masks and the padding byte. The
/// expression-bodied aliases at the end read the same storage. Setting a property therefore also
/// changes its alias, and none of the aliases can be assigned.
/// </summary>
internal class FrameConfig
{
	private ProtocolInterpreter primaryAddress;

	private ProtocolInterpreter secondaryAddress;

	private ushort headerMask = 65280;

	private bool isExtended;

	private uint addressMask = 16777215u;

	private ushort responseMask = 65280;

	/// <summary>
	/// A public field, unlike its neighbours, which are properties; KwpDtcGroup reads it directly,
	/// and it starts at 0.
	/// </summary>
	public byte Channel;

	private ushort filterMask = 65280;

	private byte priority;

	private byte mode;

	private byte paddingByte = 175;

	public ProtocolInterpreter PrimaryAddress
	{
		get
		{
			return primaryAddress;
		}
		set
		{
			primaryAddress = value;
		}
	}

	public ProtocolInterpreter SecondaryAddress
	{
		get
		{
			return secondaryAddress;
		}
		set
		{
			secondaryAddress = value;
		}
	}

	public ushort HeaderMask
	{
		get
		{
			return headerMask;
		}
		set
		{
			headerMask = value;
		}
	}

	public bool IsExtended
	{
		get
		{
			return isExtended;
		}
		set
		{
			isExtended = value;
		}
	}

	public uint AddressMask
	{
		get
		{
			return addressMask;
		}
		set
		{
			addressMask = value;
		}
	}

	public ushort ResponseMask
	{
		get
		{
			return responseMask;
		}
		set
		{
			responseMask = value;
		}
	}

	public byte Priority
	{
		get
		{
			return priority;
		}
		set
		{
			priority = value;
		}
	}

	public ushort FilterMask
	{
		get
		{
			return filterMask;
		}
		set
		{
			filterMask = value;
		}
	}

	public byte PaddingByte
	{
		get
		{
			return paddingByte;
		}
		set
		{
			paddingByte = value;
		}
	}

	public byte Mode
	{
		get
		{
			return mode;
		}
		set
		{
			mode = value;
		}
	}

	/// <summary>
	/// The trouble-code reader's names for the values above: the sessions entered and left around
	/// a read or clear, the group and status bytes sent with the read requests, and the groups
	/// cleared.
	/// </summary>
	public ProtocolInterpreter EnterInterpreter => PrimaryAddress;
	/// <summary>
	/// Null until SecondaryAddress is assigned, and EnterInterpreter is likewise null until
	/// PrimaryAddress is set.
	/// </summary>
	public ProtocolInterpreter ExitInterpreter => SecondaryAddress;
	public ushort ClearGroup => HeaderMask;
	public bool ClearAll => IsExtended;
	/// <summary>
	/// Defaults to 16777215 through addressMask.
	/// </summary>
	public uint ClearGroupFull => AddressMask;
	public ushort DtcStatusGroup => ResponseMask;
	public byte KwpDtcGroup => Channel;
	public ushort DtcGroup => FilterMask;
	/// <summary>
	/// DtcStatus and DtcFormat stay 0 until Priority and Mode are set.
	/// </summary>
	public byte DtcStatus => Priority;
	public byte DtcFormat => Mode;
	/// <summary>
	/// Defaults to 175 through paddingByte.
	/// </summary>
	public byte DtcStatusMask => PaddingByte;
}
