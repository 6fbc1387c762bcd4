/// <summary>
/// Plain holder for drawing-style values. It does no checks: a setter accepts any value of its
/// type.
/// </summary>
internal class StyleSettings {
	// Fields
	private PayloadReplayer primaryBrush;
	private PayloadReplayer secondaryBrush;
	private bool isVisible;
	/// <summary>
	/// Opacity is a public field with no property, so it is set directly, unlike Alpha and Tint. It
	/// starts at 0.
	/// </summary>
	public byte Opacity;
	private byte alpha;
	private byte tint;
	// Properties
	public PayloadReplayer PrimaryBrush {
		get { return primaryBrush; }
		set { primaryBrush = value; }
	}
	public PayloadReplayer SecondaryBrush {
		get { return secondaryBrush; }
		set { secondaryBrush = value; }
	}
	public ushort BorderWidth {
		get { return borderWidth; }
		set { borderWidth = value; }
	}
	public bool IsVisible {
		get { return isVisible; }
		set { isVisible = value; }
	}
	public uint BackColor {
		get { return backColor; }
		set { backColor = value; }
	}
	public ushort Padding {
		get { return padding; }
		set { padding = value; }
	}
	public byte Alpha {
		get { return alpha; }
		set { alpha = value; }
	}
	public ushort Spacing {
		get { return spacing; }
		set { spacing = value; }
	}
	public byte Shade {
		get { return shade; }
		set { shade = value; }
	}
	public byte Tint {
		get { return tint; }
		set { tint = value; }
	}

	/// <summary>
	/// These initializers run before the constructor body even though they are declared below the
	/// properties. That gives the nonzero defaults shown here, while isVisible, alpha and tint
	/// start at false and 0.
	/// </summary>
	private ushort borderWidth = 65280;
	private uint backColor = 16777215;
	private ushort padding = 65280;
	private ushort spacing = 65280;
	private byte shade = 175;
	// Constructors
	public StyleSettings() {
	}

	/// <summary>
	/// The trouble-code client's names for the values above: the sessions entered and left around
	/// a read or clear, the group and status bytes sent with the read requests, and the groups
	/// cleared.
	/// </summary>
	public PayloadReplayer EnterSequence => PrimaryBrush;
	public PayloadReplayer ExitSequence => SecondaryBrush;
	public ushort ClearGroupId => BorderWidth;
	public bool ClearAllGroups => IsVisible;
	public uint ClearGroupId24 => BackColor;
	public ushort StatusGroup => Padding;
	public byte CodeGroup => Opacity;
	public ushort GroupMask => Spacing;
	public byte StatusMask => Alpha;
	public byte RecordFormat => Tint;
	public byte ReportMask => Shade;
}
