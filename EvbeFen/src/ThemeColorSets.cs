using Android.Graphics;

/// <summary>
/// Colour set for one UI theme; each concrete theme supplies a style resource, an icon resource and
/// an accent colour, and the rest derive from those.
/// </summary>
abstract class ThemeColorSet {

	public abstract int StyleResourceId { get; }

	public abstract Color BackgroundColor { get; }
	public abstract Color MutedTextColor { get; }
	public abstract Color StrongTextColor { get; }
	public abstract Color SubtleTextColor { get; }
	public abstract Color PanelColor { get; }
	public abstract Color BrandColor { get; }
	public abstract Color HighlightColor { get; }
	public abstract Color LinkColor { get; }
	public abstract Color SurfaceColor { get; }
	public abstract Color DividerColor { get; }
	public abstract Color ControlColor { get; }
	public abstract Color InputBackgroundColor { get; }
	public abstract Color SelectedColor { get; }
	public abstract Color PlaceholderColor { get; }
	public abstract Color FocusColor { get; }
	public abstract Color HighlightAltColor { get; }
	public abstract int IconResourceId { get; }
	/// <summary>
	/// Protected because it is only an input to the public brand, control, selected and focus
	/// colours, which all return it.
	/// </summary>
	protected abstract Color AccentColor { get; }

	// The dashboard colours of this theme, under the names the dashboard screens use.
	public Color Background => BackgroundColor;
	public Color NormalTitleText => MutedTextColor;
	public Color NormalValueText => StrongTextColor;
	public Color NormalUnitText => SubtleTextColor;
	public Color NormalBarTrack => PanelColor;
	public Color NormalBarFill => BrandColor;
	public Color Alarm => HighlightColor;
	public Color WarmingUp => LinkColor;
	public Color ChartAreaBackground => SurfaceColor;
	public Color ChartAxes => DividerColor;
	public Color DefaultChartColor => BrandColor;
	public Color DefaultLineColor => BrandColor;
	public Color LedBarMinColor => InputBackgroundColor;
	public Color LedBarMaxColor => BrandColor;



	/// <summary>
	/// Construction goes through ThemeFactory, so callers never pick a concrete subclass
	/// themselves.
	/// </summary>
	public static ThemeColorSet Create(ThemeKind theme) {
		return ThemeFactory.CreateTheme(theme);
	}
}


/// <summary>
/// Greys are chosen for a white background: strong text is darkest (51), muted is 102, subtle and
/// dividers are lightest (153).
/// </summary>
abstract class LightThemeColors : ThemeColorSet {
	public override Color BackgroundColor => Color.White;
	public override Color MutedTextColor => new Color(102, 102, 102);
	public override Color StrongTextColor => new Color(51, 51, 51);
	public override Color SubtleTextColor => new Color(153, 153, 153);
	public override Color PanelColor => new Color(240, 240, 240);
	/// <summary>
	/// Brand, control, selected and focus all follow AccentColor, so a new theme changes all four
	/// by overriding one property.
	/// </summary>
	public override Color BrandColor => AccentColor;
	public override Color HighlightColor => StatusColors.ErrorColor;
	public override Color LinkColor => Color.Blue;
	public override Color SurfaceColor => Color.White;
	public override Color DividerColor => new Color(153, 153, 153);
	public override Color ControlColor => AccentColor;
	public override Color InputBackgroundColor => new Color(240, 240, 240);
	public override Color SelectedColor => AccentColor;
	public override Color PlaceholderColor => Color.LightGray;
	public override Color FocusColor => AccentColor;
	public override Color HighlightAltColor => StatusColors.ErrorColor;
}

/// <summary>
/// Greys here mirror the light theme: strong text 204 is lightest on black, and subtle 102 is
/// dimmest, so the order of emphasis stays the same.
/// </summary>
abstract class DarkThemeColors : ThemeColorSet {
	public override Color BackgroundColor => Color.Black;
	public override Color MutedTextColor => new Color(153, 153, 153);
	public override Color StrongTextColor => new Color(204, 204, 204);
	public override Color SubtleTextColor => new Color(102, 102, 102);
	public override Color PanelColor => new Color(32, 32, 32);
	public override Color BrandColor => AccentColor;
	public override Color HighlightColor => StatusColors.ErrorColor;
	public override Color LinkColor => Color.Blue;
	public override Color SurfaceColor => Color.Black;
	public override Color DividerColor => new Color(102, 102, 102);
	public override Color ControlColor => AccentColor;
	public override Color InputBackgroundColor => new Color(32, 32, 32);
	public override Color SelectedColor => AccentColor;
	public override Color PlaceholderColor => Color.LightGray;
	public override Color FocusColor => AccentColor;
	public override Color HighlightAltColor => StatusColors.ErrorColor;
}


abstract class LightThemeBase : LightThemeColors {
}

class LightThemeDefault : LightThemeBase {
	/// <summary>
	/// Resource IDs are written as literal numbers, so they must be kept in step with the generated
	/// resources whenever those are rebuilt.
	/// </summary>
	public override int StyleResourceId => Resource.Style.LightThemeDefault;
	public override int IconResourceId => Resource.Id.CanSnifferToggle;
	protected override Color AccentColor => StatusColors.SuccessColor;
}

class DarkYellowTheme : DarkThemeColors {

	public override int StyleResourceId => Resource.Style.DarkYellowTheme;
	public override int IconResourceId => Resource.Id.InputSeekBar;
	protected override Color AccentColor => Color.Yellow;

}

class DarkWhiteTheme : DarkThemeColors {

	public override int StyleResourceId => Resource.Style.DarkWhiteTheme;
	public override int IconResourceId => 2131165455;
	/// <summary>
	/// With a white accent, brand, control, selected and focus colours all match the light-theme
	/// background colour.
	/// </summary>
	protected override Color AccentColor => Color.White;

}

class DarkGreenTheme : DarkThemeColors {

	public override int StyleResourceId => Resource.Style.DarkGreenTheme;
	public override int IconResourceId => 2131165406;
	protected override Color AccentColor => new Color(65, 177, 73);

}

class DarkBlueTheme : DarkThemeColors {

	public override int StyleResourceId => Resource.Style.DarkBlueTheme;
	public override int IconResourceId => 2131165415;
	protected override Color AccentColor => new Color(63, 93, 170);

}
