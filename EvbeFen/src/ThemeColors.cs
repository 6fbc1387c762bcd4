using Android.Content;
using Android.Graphics;
using Android.Runtime;

internal static class ThemeColors
{
	public static readonly Color DefaultBackground;

	public static readonly Color HintTextColor;

	public static readonly Color PrimaryTextColor;

	public static readonly Color SecondaryTextColor;

	public static readonly Color PanelBackground;

	public static readonly Color BorderColor;

	public static readonly Color AccentColor;

	public static readonly Color LinkColor;

	public static readonly Color ContentBackground;

	public static readonly Color DisabledTextColor;

	public static readonly Color HighlightColor;

	public static readonly Color ControlBackground;

	public static readonly Color SelectionColor;

	public static readonly Color DividerColor;

	public static readonly Color ShadowColor;

	public static readonly Color OverlayColor;

	// The dashboard colour lists' defaults are the theme colours the text colour list (ColoursActivity)
	// falls back to: title hint grey, value primary, unit secondary, alarm accent, warming-up link;
	// the bar track is the panel background and the bar fill the highlight.
	public static Color DefaultTitleColour => HintTextColor;

	public static Color DefaultValueColour => PrimaryTextColor;

	public static Color DefaultUnitColour => SecondaryTextColor;

	public static Color DefaultAlarmColour => AccentColor;

	public static Color DefaultWarmingUpColour => LinkColor;

	public static Color DefaultBarTrackColour => PanelBackground;

	public static Color DefaultBarFillColour => HighlightColor;

	/// <summary>
	/// Several entries take their value from ResultColors, so changing a colour there also changes
	/// every entry here that copies it.
	/// </summary>
	static ThemeColors()
	{
		DefaultBackground = Color.White;
		HintTextColor = new Color(102, 102, 102);
		PrimaryTextColor = new Color(51, 51, 51);
		SecondaryTextColor = new Color(153, 153, 153);
		PanelBackground = new Color(240, 240, 240);
		// Border, highlight, selection and shadow all share one source colour, so they cannot be
		// told apart on screen unless one is reassigned.
		BorderColor = ResultColors.SuccessColor;
		AccentColor = ResultColors.ErrorColor;
		LinkColor = Color.Blue;
		ContentBackground = Color.White;
		// Disabled text uses the same grey as secondary text, and the control background matches
		// the panel background.
		DisabledTextColor = new Color(153, 153, 153);
		HighlightColor = ResultColors.SuccessColor;
		ControlBackground = new Color(240, 240, 240);
		SelectionColor = ResultColors.SuccessColor;
		DividerColor = Color.LightGray;
		ShadowColor = ResultColors.SuccessColor;
		OverlayColor = ResultColors.ErrorColor;
	}
}
