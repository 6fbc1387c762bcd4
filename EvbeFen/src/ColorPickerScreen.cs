/*
 * Presents a colour choice three ways and keeps them in step: a grid of preset swatches with an
 * optional default swatch, four RGBA sliders, and a hex text field. Each input path (grid click,
 * default swatch click, slider drag, hex edit) builds a Color, pushes it to the preview, the
 * slider value labels, the sliders and the hex field, stores it in SelectedColor, and raises
 * ColorChanged. After slider or hex edits, UpdateCustomColorSelection re-derives which swatch, if
 * any, should appear checked. Two toggle buttons set _showFullBackgroundColor, which shows one of
 * two layouts and hides the other. Callers set InitialColor, SelectedColor, ShowFullColor and
 * Removable before the view loads, because ViewDidLoad reads them once to build and seed the
 * controls.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;

using EvbeFen.Android.Viewtiful;

using DrareTo;

using Google.Android.Material.Button;
using Google.Android.Material.Slider;

/// <summary>
/// Implements IColorPickerView; SelectedColor is null when the default swatch is chosen, otherwise
/// the chosen Color.
/// </summary>
class ColorPickerScreen : HudViewControllerBase, IColorPickerView
{
    /// <summary>
    /// Grid adapter that renders each Color as a CheckableColorView sized to ItemWidth by
    /// ItemHeight.
    /// </summary>
    private class ColorSwatchAdapter : ItemListAdapter<Color>
    {
        public int ItemWidth { get; set; } = 100;
        public int ItemHeight { get; set; } = 100;

        public ColorSwatchAdapter(Context context) : base(context) { }
        public ColorSwatchAdapter(Context context, IEnumerable<Color> colors) : base(context, colors) { }
        /// <summary>
        /// Reuses convertView when the grid recycles one and creates a new view only when it is
        /// null. Colour and layout size are reassigned every call, so a recycled view never keeps a
        /// previous position's swatch.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = (CheckableColorView)convertView;
            if (item == null)
                item = new CheckableColorView(HostContext);

            var view = item;
            view.Color = this[position];
            view.LayoutParameters = new ViewGroup.LayoutParams(ItemWidth, ItemHeight);
            return view;
        }
    }

    /// <summary>
    /// Preset palette; grid positions index straight into this array, and
    /// UpdateCustomColorSelection searches it to find which swatch to check. Color.Rgb entries are
    /// fully opaque, so a custom colour only matches a swatch when its alpha is 255.
    /// </summary>
    private static readonly Color[] _colors =
    {
        Color.Rgb(8, 41, 56),
        Color.Rgb(2, 21, 67),
        Color.Rgb(13, 2, 44),
        Color.Rgb(33, 2, 46),
        Color.Rgb(41, 2, 21),
        Color.Rgb(71, 2, 2),
		Color.Rgb(70, 19, 3),
		Color.Rgb(66, 39, 4),
		Color.Rgb(66, 46, 5),
		Color.Rgb(83, 79, 10),
		Color.Rgb(62, 65, 12),
		Color.Rgb(29, 45, 13),
        Color.Rgb(18, 60, 81),
        Color.Rgb(10, 34, 100),
        Color.Rgb(20, 5, 64),
        Color.Rgb(48, 9, 69),
        Color.Rgb(66, 8, 31),
        Color.Rgb(109, 6, 6),
		Color.Rgb(102, 29, 6),
		Color.Rgb(101, 57, 9),
		Color.Rgb(99, 67, 10),
		Color.Rgb(122, 116, 20),
		Color.Rgb(91, 99, 19),
		Color.Rgb(43, 70, 23),
        Color.Rgb(31, 90, 122),
        Color.Rgb(21, 49, 151),
        Color.Rgb(32, 13, 96),
        Color.Rgb(76, 16, 102),
        Color.Rgb(99, 15, 44),
        Color.Rgb(162, 17, 13),
		Color.Rgb(153, 43, 15),
		Color.Rgb(150, 86, 18),
		Color.Rgb(148, 104, 21),
		Color.Rgb(182, 176, 36),
		Color.Rgb(138, 152, 34),
		Color.Rgb(64, 104, 35),
        Color.Rgb(44, 122, 162),
        Color.Rgb(31, 67, 201),
        Color.Rgb(42, 22, 128),
        Color.Rgb(101, 26, 140),
        Color.Rgb(132, 20, 63),
        Color.Rgb(215, 26, 22),
		Color.Rgb(204, 60, 22),
		Color.Rgb(199, 113, 27),
		Color.Rgb(198, 140, 31),
		Color.Rgb(242, 233, 51),
		Color.Rgb(183, 200, 47),
		Color.Rgb(87, 140, 46),
        Color.Rgb(56, 147, 205),
        Color.Rgb(39, 78, 250),
        Color.Rgb(59, 30, 161),
        Color.Rgb(132, 36, 173),
        Color.Rgb(165, 25, 76),
        Color.Rgb(241, 41, 34),
		Color.Rgb(242, 83, 32),
		Color.Rgb(245, 153, 38),
		Color.Rgb(246, 187, 43),
		Color.Rgb(254, 251, 75),
		Color.Rgb(209, 233, 65),
		Color.Rgb(103, 172, 57),
        Color.Rgb(72, 187, 249),
        Color.Rgb(51, 115, 249),
        Color.Rgb(74, 46, 226),
        Color.Rgb(172, 52, 235),
        Color.Rgb(218, 38, 104),
        Color.Rgb(242, 74, 71),
		Color.Rgb(244, 111, 64),
		Color.Rgb(246, 164, 63),
		Color.Rgb(248, 192, 66),
		Color.Rgb(253, 246, 102),
		Color.Rgb(222, 236, 95),
		Color.Rgb(136, 203, 85),
        Color.Rgb(79, 205, 250),
        Color.Rgb(99, 149, 251),
        Color.Rgb(114, 58, 249),
        Color.Rgb(196, 64, 249),
        Color.Rgb(228, 90, 141),
        Color.Rgb(244, 119, 114),
		Color.Rgb(245, 147, 110),
		Color.Rgb(246, 186, 107),
		Color.Rgb(249, 208, 107),
		Color.Rgb(254, 250, 139),
		Color.Rgb(230, 241, 132),
		Color.Rgb(164, 216, 126),
        Color.Rgb(137, 222, 251),
        Color.Rgb(153, 184, 252),
        Color.Rgb(160, 119, 250),
        Color.Rgb(216, 123, 251),
        Color.Rgb(238, 145, 179),
        Color.Rgb(246, 163, 160),
		Color.Rgb(248, 183, 157),
		Color.Rgb(250, 209, 156),
		Color.Rgb(251, 222, 157),
		Color.Rgb(254, 251, 176),
		Color.Rgb(239, 246, 173),
		Color.Rgb(195, 229, 168),
        Color.Rgb(193, 237, 252),
        Color.Rgb(202, 219, 252),
        Color.Rgb(207, 189, 252),
        Color.Rgb(235, 188, 252),
        Color.Rgb(246, 200, 217),
        Color.Rgb(250, 210, 208),
		Color.Rgb(251, 219, 207),
		Color.Rgb(252, 232, 205),
		Color.Rgb(253, 238, 205),
		Color.Rgb(254, 252, 216),
		Color.Rgb(246, 249, 213),
		Color.Rgb(216, 232, 203),
        Color.Rgb(237, 250, 255),
        Color.Rgb(241, 245, 255),
        Color.Rgb(242, 236, 254),
        Color.Rgb(250, 236, 254),
        Color.Rgb(254, 239, 244),
        Color.Rgb(254, 242, 241),
		Color.Rgb(254, 245, 241),
		Color.Rgb(254, 248, 241),
		Color.Rgb(254, 250, 240),
		Color.Rgb(255, 254, 243),
		Color.Rgb(253, 254, 243),
		Color.Rgb(247, 253, 244),
        Color.White,
        Color.Rgb(230, 230, 230),
        Color.Rgb(205, 205, 205),
        Color.Rgb(179, 179, 179),
        Color.Rgb(154, 154, 154),
        Color.Rgb(128, 128, 128),
        Color.Rgb(102, 102, 102),
		Color.Rgb(77, 77, 77),
		Color.Rgb(52, 52, 52),
		Color.Rgb(26, 26, 26),
		Color.Rgb(0, 0, 0),
		Color.Rgb(239, 239, 244)
    };

    /// <summary>
    /// When true, softwareColorLayout is visible and customColorLayout is hidden; when false, the
    /// reverse.
    /// </summary>
    private bool _showFullBackgroundColor;
    /// <summary>
    /// True only while UpdateSoftwareColor writes the hex text, so SoftwareColorTextChanged can
    /// ignore that programmatic change instead of reparsing it.
    /// </summary>
    private bool _userChangeInBackgroundColor = false;

    /// <summary>
    /// Exists only when InitialColor was non-null at ViewDidLoad; every access to it is guarded by
    /// an InitialColor check.
    /// </summary>
    CheckableColorView transparentView;

    protected override int LayoutId => Resource.Layout.color_picker_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View backgroundColorLayout { get; set; }

    [Bind(Resource.Id.background_color_type)]
    MaterialButtonToggleGroup backgroundColorType { get; set; }

    [Bind(Resource.Id.color_picker_button)]
    Button colorPicker { get; set; }

    [Bind(Resource.Id.custom_color_button)]
    Button customColor { get; set; }

    [Bind(Resource.Id.custom_color_layout)]
    LinearLayout customColorLayout { get; set; }

    [Bind(Resource.Id.color_panel)]
    FrameLayout colorPanel { get; set; }

    [Bind(Resource.Id.color_grid)]
    GridView colorGrid { get; set; }

    [Bind(Resource.Id.software_color_layout)]
    LinearLayout softwareColorLayout { get; set; }

    [Bind(Resource.Id.background_color_preview)]
    View backgroundColorPreview { get; set; }

    [Bind(Resource.Id.r_description)]
    TextView rDescription { get; set; }

    [Bind(Resource.Id.g_description)]
    TextView gDescription { get; set; }

    [Bind(Resource.Id.b_description)]
    TextView bDescription { get; set; }

    [Bind(Resource.Id.a_description)]
    TextView aDescription { get; set; }

    [Bind(Resource.Id.r_slider)]
    Slider rSlider { get; set; }

    [Bind(Resource.Id.g_slider)]
    Slider gSlider { get; set; }

    [Bind(Resource.Id.b_slider)]
    Slider bSlider { get; set; }

    [Bind(Resource.Id.a_slider)]
    Slider aSlider { get; set; }

    [Bind(Resource.Id.r_value)]
    TextView rValue { get; set; }

    [Bind(Resource.Id.g_value)]
    TextView gValue { get; set; }

    [Bind(Resource.Id.b_value)]
    TextView bValue { get; set; }

    [Bind(Resource.Id.a_value)]
    TextView aValue { get; set; }

    [Bind(Resource.Id.software_color)]
    EditText softwareColor { get; set; }

    /// <summary>
    /// Operator precedence makes this (InitialColor.HasValue &amp;&amp; default swatch checked) ||
    /// any grid item checked, i.e. whether the current colour is one of the presets.
    /// </summary>
    private bool HasSoftwareColor
    {
        get
        {
            if (InitialColor.HasValue && transparentView.Checked || colorGrid.CheckedItemCount != 0)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Colour the default swatch shows and the value restored by clearing; null means no default
    /// swatch is created.
    /// </summary>
    public Color? InitialColor { get; set; } = null;
    public Color? SelectedColor { get; set; } = null;
    /// <summary>
    /// Chooses between the 8-digit RRGGBBAA hex form with an alpha slider, and the 6-digit RRGGBB
    /// form with the alpha row hidden.
    /// </summary>
    public bool ShowFullColor { get; set; } = true;
    // False hides the default swatch, so the colour cannot be cleared back to the default.
    public bool Removable { get; set; } = true;

    /// <summary>
    /// Resets the layout mode to false, so ViewDidLoad checks the color_picker_button toggle unless
    /// something changes the flag in between.
    /// </summary>
    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(130778);

        _showFullBackgroundColor = false;
    }

    /// <summary>
    /// Handlers are attached only after the controls are seeded. That way, setting the initial
    /// slider values and hex text does not raise ColorChanged.
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(backgroundColorLayout, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        if (InitialColor != null)
        {
            transparentView = new CheckableColorView(Activity)
            {
                Color = InitialColor.Value,
                Text = StringTable.GetString(130758),
                LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent),
                Clickable = true,
                Visibility = Removable ? ViewStates.Visible : ViewStates.Gone,
            };
            colorPanel.AddView(transparentView);
        }

        if (!_showFullBackgroundColor)
            backgroundColorType.Check(Resource.Id.color_picker_button);
        else
            backgroundColorType.Check(Resource.Id.custom_color_button);
        // The grid must have its adapter before UpdateCustomColorSelection marks a checked
        // position.
        InitColorGrid();

        UpdateCustomColorSelection();
        AdjustSoftwareColorEditText();
        UpdateShowFullBackgroundColor();

        // Starting colour falls back in order: SelectedColor, then InitialColor, then black.
        Color color = SelectedColor != null ? SelectedColor.Value : InitialColor ?? Color.Black;

        UpdateBackgroundPreview(color);
        UpdateCustomColor(color);
        UpdateCustomColorPreview(color);
        UpdateSoftwareColor(color);

        // When the starting colour matches no preset, the screen opens on softwareColorLayout
        // instead.
        if (!HasSoftwareColor)
            _showFullBackgroundColor = true;
        UpdateLayoutVisibility();

        colorGrid.ItemClick += ColorGridItemClick;
        if (InitialColor != null)
            transparentView.Click += TransparentViewClick;
        colorPicker.Click += ColorPickerClick;
        customColor.Click += CustomColorClick;

        SliderExtensions.AddValueChangeListener(rSlider, this);
        SliderExtensions.AddValueChangeListener(gSlider, this);
        SliderExtensions.AddValueChangeListener(bSlider, this);
        SliderExtensions.AddValueChangeListener(aSlider, this);

        softwareColor.TextChanged += SoftwareColorTextChanged;
    }

    private void UpdateLayoutVisibility()
    {
        customColorLayout.Visibility = _showFullBackgroundColor ? ViewStates.Invisible : ViewStates.Visible;
        softwareColorLayout.Visibility = _showFullBackgroundColor ? ViewStates.Visible : ViewStates.Invisible;
    }

    private void CustomColorClick(object sender, System.EventArgs e)
    {
        _showFullBackgroundColor = true;
        UpdateLayoutVisibility();
    }

    private void ColorPickerClick(object sender, System.EventArgs e)
    {
        _showFullBackgroundColor = false;
        UpdateLayoutVisibility();
    }

    /// <summary>
    /// Splits the screen width into twelve equal columns and spreads the leftover pixels as side
    /// padding. For a width of 1085: colorWidth = 90, leftover = 5, left padding 2, right padding
    /// 3. The same padding on colorPanel keeps the default swatch aligned with the grid.
    /// </summary>
    private void InitColorGrid()
    {
        var metrics = Activity.Resources.DisplayMetrics;

        int screenWidth = metrics.WidthPixels;
        int colorWidth = screenWidth / 12;
        int totalHMargin = screenWidth % colorWidth;
        int hMargin = totalHMargin / 2;
        int hMarginRight = totalHMargin - hMargin;
        var adapter = new ColorSwatchAdapter(Activity, _colors)
        {
            ItemWidth = colorWidth,
            ItemHeight = (int)(40f * metrics.ScaledDensity),
        };

        colorGrid.SetColumnWidth(colorWidth);
        colorGrid.SetPadding(hMargin, 0, hMarginRight, 0);
        colorPanel.SetPadding(hMargin, 0, hMarginRight, 0);
        colorGrid.Adapter = adapter;
    }

    /// <summary>
    /// Choosing a preset unchecks the default swatch and copies the preset into every other control
    /// before notifying listeners.
    /// </summary>
    private void ColorGridItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        if (InitialColor != null)
            transparentView.Checked = false;
        var color = _colors[e.Position];

        UpdateBackgroundPreview(color);
        UpdateCustomColor(color);
        UpdateCustomColorPreview(color);
        UpdateSoftwareColor(color);

        SelectedColor = color;

        ColorChanged?.Invoke(this, SelectedColor);
    }

    /// <summary>
    /// Selecting the default swatch clears any grid check and shows InitialColor. SelectedColor
    /// becomes null, so listeners receive null rather than the colour. The black fallback is not
    /// reached here, because this handler is attached only when InitialColor exists.
    /// </summary>
    private void TransparentViewClick(object sender, System.EventArgs e)
    {
        transparentView.Checked = true;
        if (colorGrid.CheckedItemPosition != -1)
            colorGrid.SetItemChecked(colorGrid.CheckedItemPosition, false);
        var color = InitialColor ?? Color.Black;

        UpdateBackgroundPreview(color);
        UpdateCustomColor(color);
        UpdateCustomColorPreview(color);
        UpdateSoftwareColor(color);

        SelectedColor = new Color?();

        ColorChanged?.Invoke(this, SelectedColor);
    }

    /// <summary>
    /// Clears every check, then re-marks one: the default swatch when SelectedColor is null, or the
    /// first grid entry equal to SelectedColor. When neither applies, nothing stays checked.
    /// </summary>
    private void UpdateCustomColorSelection()
    {
        if (InitialColor != null)
            transparentView.Checked = false;

        if (colorGrid.CheckedItemPosition != -1)
            colorGrid.SetItemChecked(colorGrid.CheckedItemPosition, false);

        if (SelectedColor == null)
        {
            if (InitialColor != null)
                transparentView.Checked = true;
            return;
        }

        // SelectedColor is boxed, and a boxed Color? with a value boxes as Color, so Equals
        // compares against the palette entries directly.
        int colorIndex = System.Array.IndexOf(_colors, SelectedColor);
        if (colorIndex != -1)
            colorGrid.SetItemChecked(colorIndex, true);
    }

    private void UpdateShowFullBackgroundColor()
    {
        aDescription.Visibility = ShowFullColor ? ViewStates.Visible : ViewStates.Gone;
        aSlider.Visibility = ShowFullColor ? ViewStates.Visible : ViewStates.Gone;
        aValue.Visibility = ShowFullColor ? ViewStates.Visible : ViewStates.Gone;
    }

    /// <summary>
    /// Caps the hex field at 8 characters in full-colour mode and 6 otherwise, matching the lengths
    /// SoftwareColorTextChanged parses.
    /// </summary>
    private void AdjustSoftwareColorEditText()
    {
        softwareColor.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ShowFullColor ? 8 : 6) });
    }

    private void UpdateBackgroundPreview(Color color)
    {
        backgroundColorPreview.SetBackgroundColor(color);
    }

    private void UpdateCustomColor(Color color)
    {
        rSlider.Value = color.R;
        gSlider.Value = color.G;
        bSlider.Value = color.B;
        aSlider.Value = color.A;
    }

    private void UpdateCustomColorPreview(Color color)
    {
        rValue.Text = color.R.ToString();
        gValue.Text = color.G.ToString();
        bValue.Text = color.B.ToString();
        aValue.Text = color.A.ToString();
    }

    /// <summary>
    /// The flag is raised around the Text assignment because the TextChanged handler runs during
    /// that assignment. The white background clears any red error state left by an earlier invalid
    /// entry.
    /// </summary>
    private void UpdateSoftwareColor(Color color)
    {
        _userChangeInBackgroundColor = true;

        if (ShowFullColor)
            softwareColor.Text = string.Format(StringTable.GetString(130462), color.R, color.G, color.B, color.A);
        else
            softwareColor.Text = string.Format(StringTable.GetString(130495), color.R, color.G, color.B);

        _userChangeInBackgroundColor = false;

        softwareColor.SetBackgroundColor(Color.White);
    }

    /// <summary>
    /// Programmatic slider updates (fromUser false) return early, so UpdateCustomColor does not
    /// feed back into this method. All four sliders are read, not only the one that moved. The
    /// sliders are not reassigned here, and UpdateCustomColorSelection afterwards checks a matching
    /// swatch, if any.
    /// </summary>
    public void OnSliderValueChanged(Slider slider, float value, bool fromUser)
    {
        if (!fromUser)
            return;

        int r = (int)rSlider.Value;
        int g = (int)gSlider.Value;
        int b = (int)bSlider.Value;
        int a = (int)aSlider.Value;

        Color color = new Color(r, g, b, a);
        UpdateBackgroundPreview(color);
        UpdateCustomColorPreview(color);
        UpdateSoftwareColor(color);

        SelectedColor = color;
        ColorChanged?.Invoke(this, SelectedColor);

        UpdateCustomColorSelection();
    }

    /// <summary>
    /// Parses only when the text has exactly the expected length, reading two hex digits per
    /// channel. For example, "FF8000C0" gives r=255, g=128, b=0, a=192. In 6-digit mode the alpha
    /// digits come from the string table. Any other length, or any pair that fails to parse, leaves
    /// the colour unchanged and turns the field red.
    /// </summary>
    private void SoftwareColorTextChanged(object sender, Android.Text.TextChangedEventArgs e)
    {
        if (_userChangeInBackgroundColor == true)
            return;

        var text = e.Text.ToString();

        int length = ShowFullColor ? 8 : 6;
        bool colorChanged = false;
        if (text.Length == length)
        {
            var rParam = text.Substring(0, 2);
            string gParam;
            string bParam;
            string aParam;
            if (ShowFullColor)
            {
                gParam = text.Substring(2, 2);
                bParam = text.Substring(4, 2);
                aParam = text.Substring(6, 2);
            }
            else
            {
                gParam = text.Substring(2, 2);
                bParam = text.Substring(4, 2);
                aParam = StringTable.GetString(130065);
            }

            if (byte.TryParse(rParam, System.Globalization.NumberStyles.HexNumber, null, out byte r) &&
                byte.TryParse(gParam, System.Globalization.NumberStyles.HexNumber, null, out byte g) &&
                byte.TryParse(bParam, System.Globalization.NumberStyles.HexNumber, null, out byte b) &&
                byte.TryParse(aParam, System.Globalization.NumberStyles.HexNumber, null, out byte a))
            {
                colorChanged = true;
                var color = new Color(r, g, b, a);

                UpdateBackgroundPreview(color);
                // The hex field itself is not rewritten here, so the user's typing is left as
                // entered.
                UpdateCustomColor(color);
                UpdateCustomColorPreview(color);

                SelectedColor = color;

                ColorChanged?.Invoke(this, SelectedColor);

                UpdateCustomColorSelection();
            }
        }

        softwareColor.SetBackgroundColor(colorChanged ? Color.White : Color.Red);
    }

    /// <summary>
    /// Raised after every user selection with the new SelectedColor, including null when the
    /// default swatch is chosen.
    /// </summary>
    public event System.EventHandler<Color?> ColorChanged;
}
