/*
 * Lets the user choose a colour either from a fixed palette grid, from an optional "original"
 * colour tile, or by editing red, green, blue and optional alpha values with seekbars or a hex
 * text box. The result is returned to the caller as a string when Back is pressed. OnCreate reads
 * the intent or the saved bundle, builds the views and shows one starting colour everywhere. After
 * that, each input handler turns its input into a Color, pushes it to the other displays, stores
 * it in selectedColour and re-marks the matching preset. The updatingSeekBars and updatingText
 * flags stop each display's own write from coming back through its change event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;

[Activity(Label = "Colour Picker")]
internal class ColourPickerActivity : PresenterActivity
{
    /// <summary>
    /// Read from the intent and true when the extra is absent. It sets the hex length limit (8 or
    /// 6), the hex text format and whether the alpha row is shown.
    /// </summary>
    bool alphaEnabled;

    /// <summary>
    /// The chosen colour in the text form ParseColour reads. Null means the original colour is
    /// chosen, which is the value OnBackPressed returns in that case.
    /// </summary>
    string selectedColour;

    /// <summary>
    /// Chooses which of the palette and custom panels is visible. It is kept across activity
    /// recreation through the saved bundle.
    /// </summary>
    bool customMode;

    /// <summary>
    /// Set while UpdateHexText writes HexEditText, so that OnHexTextChanged ignores the TextChanged
    /// event caused by that write.
    /// </summary>
    bool updatingText;

    /// <summary>
    /// Set while UpdateSeekBars writes all four progress values. Without it, each write would call
    /// OnSeekBarProgressChanged and rebuild a colour from a mix of old and new channels.
    /// </summary>
    bool updatingSeekBars;

    /// <summary>
    /// True only when the intent carried an original colour. Every use of originalColourView is
    /// guarded by this flag, because the view is only created when it is true.
    /// </summary>
    bool hasOriginalColour;

    /// <summary>
    /// Black when no original colour was supplied. It is shown when selectedColour is null.
    /// </summary>
    Android.Graphics.Color originalColour;

    DrareTo.CheckableColorView originalColourView;

    Android.Widget.Button paletteButton;

    Android.Widget.Button customButton;

    Android.Widget.LinearLayout paletteLayout;

    Android.Widget.FrameLayout originalColourLayout;

    Android.Widget.GridView colourGrid;

    Android.Widget.LinearLayout customLayout;

    Android.Views.View colourPreview;

    Android.Widget.TextView redLabel;

    Android.Widget.TextView greenLabel;

    Android.Widget.TextView blueLabel;

    Android.Widget.TextView alphaLabel;

    Android.Widget.SeekBar redSeekBar;

    Android.Widget.SeekBar greenSeekBar;

    Android.Widget.SeekBar blueSeekBar;

    Android.Widget.SeekBar alphaSeekBar;

    Android.Widget.TextView redValueText;

    Android.Widget.TextView greenValueText;

    Android.Widget.TextView blueValueText;

    Android.Widget.TextView alphaValueText;

    Android.Widget.EditText hexEditText;

    /// <summary>
    /// This and the following view properties wrap their fields directly. They are assigned once,
    /// in OnCreate, from the layout, and the handlers expect them to be non-null after that.
    /// </summary>
    Android.Widget.Button PaletteButton
    {
        get
        {
            return paletteButton;
        }

        set
        {
            paletteButton = value;
        }
    }

    Android.Widget.Button CustomButton
    {
        get
        {
            return customButton;
        }

        set
        {
            customButton = value;
        }
    }

    Android.Widget.LinearLayout PaletteLayout
    {
        get
        {
            return paletteLayout;
        }

        set
        {
            paletteLayout = value;
        }
    }

    Android.Widget.FrameLayout OriginalColourLayout
    {
        get
        {
            return originalColourLayout;
        }

        set
        {
            originalColourLayout = value;
        }
    }

    Android.Widget.GridView ColourGrid
    {
        get
        {
            return colourGrid;
        }

        set
        {
            colourGrid = value;
        }
    }

    Android.Widget.LinearLayout CustomLayout
    {
        get
        {
            return customLayout;
        }

        set
        {
            customLayout = value;
        }
    }

    Android.Views.View ColourPreview
    {
        get
        {
            return colourPreview;
        }

        set
        {
            colourPreview = value;
        }
    }

    Android.Widget.TextView RedLabel
    {
        get
        {
            return redLabel;
        }

        set
        {
            redLabel = value;
        }
    }

    Android.Widget.TextView GreenLabel
    {
        get
        {
            return greenLabel;
        }

        set
        {
            greenLabel = value;
        }
    }

    Android.Widget.TextView BlueLabel
    {
        get
        {
            return blueLabel;
        }

        set
        {
            blueLabel = value;
        }
    }

    Android.Widget.TextView AlphaLabel
    {
        get
        {
            return alphaLabel;
        }

        set
        {
            alphaLabel = value;
        }
    }

    Android.Widget.SeekBar RedSeekBar
    {
        get
        {
            return redSeekBar;
        }

        set
        {
            redSeekBar = value;
        }
    }

    Android.Widget.SeekBar GreenSeekBar
    {
        get
        {
            return greenSeekBar;
        }

        set
        {
            greenSeekBar = value;
        }
    }

    Android.Widget.SeekBar BlueSeekBar
    {
        get
        {
            return blueSeekBar;
        }

        set
        {
            blueSeekBar = value;
        }
    }

    Android.Widget.SeekBar AlphaSeekBar
    {
        get
        {
            return alphaSeekBar;
        }

        set
        {
            alphaSeekBar = value;
        }
    }

    Android.Widget.TextView RedValueText
    {
        get
        {
            return redValueText;
        }

        set
        {
            redValueText = value;
        }
    }

    Android.Widget.TextView GreenValueText
    {
        get
        {
            return greenValueText;
        }

        set
        {
            greenValueText = value;
        }
    }

    Android.Widget.TextView BlueValueText
    {
        get
        {
            return blueValueText;
        }

        set
        {
            blueValueText = value;
        }
    }

    Android.Widget.TextView AlphaValueText
    {
        get
        {
            return alphaValueText;
        }

        set
        {
            alphaValueText = value;
        }
    }

    Android.Widget.EditText HexEditText
    {
        get
        {
            return hexEditText;
        }

        set
        {
            hexEditText = value;
        }
    }

    /// <summary>
    /// True when the original tile or any grid cell is checked. OnCreate reads it right after
    /// UpdateSelection to decide whether the starting colour matches a preset.
    /// </summary>
    bool HasPresetSelection
    {
        get
        {
            return (hasOriginalColour && originalColourView.Checked) || ColourGrid.CheckedItemCount != 0;
        }
    }

    /// <summary>
    /// Creates the Activity.
    /// </summary>
    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Returns before any layout work when IsLaunchRedirected is set, so no view field is
        // assigned in that case.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.colour_picker_activity);
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
        alphaEnabled = Intent.Extras.GetBoolean(ResourceText.GetString(855628), true);
        // An original colour string must be 6 or 8 hex digits, because ParseColour throws for any
        // other length.
        string text = Intent.GetStringExtra(ResourceText.GetString(855609));
        if (text != null)
        {
            originalColour = ParseColour(text);
            hasOriginalColour = true;
        }
        else
        {
            originalColour = Android.Graphics.Color.Black;
            hasOriginalColour = false;
        }
        // A fresh start takes the selected colour from the intent and opens in palette mode. A
        // recreated activity restores both values from the keys written by OnSaveInstanceState.
        if (IsFreshStart)
        {
            selectedColour = Intent.GetStringExtra(ResourceText.GetString(855604));
            customMode = false;
        }
        else
        {
            selectedColour = savedInstanceState.GetString(ResourceText.GetString(855573));
            customMode = savedInstanceState.GetBoolean(ResourceText.GetString(855563));
        }
        PaletteButton = FindViewById<Android.Widget.Button>(Resource.Id.PaletteButton);
        PaletteLayout = FindViewById<Android.Widget.LinearLayout>(Resource.Id.PaletteLayout);
        OriginalColourLayout = FindViewById<Android.Widget.FrameLayout>(Resource.Id.OriginalColourLayout);
        ColourGrid = FindViewById<Android.Widget.GridView>(Resource.Id.ColourGrid);
        CustomLayout = FindViewById<Android.Widget.LinearLayout>(Resource.Id.CustomLayout);
        ColourPreview = FindViewById(Resource.Id.ColourPreview);
        RedLabel = FindViewById<Android.Widget.TextView>(Resource.Id.RedLabel);
        GreenLabel = FindViewById<Android.Widget.TextView>(Resource.Id.GreenLabel);
        BlueLabel = FindViewById<Android.Widget.TextView>(Resource.Id.BlueLabel);
        AlphaLabel = FindViewById<Android.Widget.TextView>(Resource.Id.AlphaLabel);
        RedSeekBar = FindViewById<Android.Widget.SeekBar>(Resource.Id.RedSeekBar);
        GreenSeekBar = FindViewById<Android.Widget.SeekBar>(Resource.Id.GreenSeekBar);
        BlueSeekBar = FindViewById<Android.Widget.SeekBar>(Resource.Id.BlueSeekBar);
        AlphaSeekBar = FindViewById<Android.Widget.SeekBar>(Resource.Id.AlphaSeekBar);
        RedValueText = FindViewById<Android.Widget.TextView>(Resource.Id.RedValue);
        GreenValueText = FindViewById<Android.Widget.TextView>(Resource.Id.GreenValue);
        BlueValueText = FindViewById<Android.Widget.TextView>(Resource.Id.BlueValue);
        AlphaValueText = FindViewById<Android.Widget.TextView>(Resource.Id.AlphaValue);
        HexEditText = FindViewById<Android.Widget.EditText>(Resource.Id.HexText);
        CustomButton = FindViewById<Android.Widget.Button>(Resource.Id.CustomButton);
        if (hasOriginalColour)
        {
            // The -1, -1 layout parameters are MATCH_PARENT for both sides, so the tile fills
            // OriginalColourLayout.
            originalColourView = new DrareTo.CheckableColorView(this)
            {
                Color = originalColour,
                Text = ResourceText.GetString(855581),
                LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(-1, -1),
                Clickable = true
            };
            OriginalColourLayout.AddView(originalColourView);
        }
        // The order matters. The adapter must be set before UpdateSelection checks a grid cell,
        // and the length filter is in place before any hex text is written.
        SetUpColourGrid();
        UpdateHexFilter();
        UpdateAlphaVisibility();
        UpdateSelection();

        // The starting colour is the selected one if any, otherwise the original (or black). No
        // change handler is attached yet, so these writes trigger nothing.
        Android.Graphics.Color color = selectedColour != null ? ParseColour(selectedColour) : originalColour;
        ShowColour(color);
        UpdateSeekBars(color);
        UpdateValueTexts(color);
        UpdateHexText(color);
        // A starting colour that matches no preset opens the custom panel. For example, "123456"
        // is not in the palette, so no grid cell gets checked and customMode becomes true.
        if (!HasPresetSelection)
        {
            customMode = true;
        }
        UpdateMode();

        // Handlers are attached only after the initial sync, and the original tile's click handler
        // only exists when that tile was created.
        ColourGrid.ItemClick += new System.EventHandler<Android.Widget.AdapterView.ItemClickEventArgs>(OnColourGridItemClick);
        if (hasOriginalColour)
        {
            originalColourView.Click += new System.EventHandler(OnOriginalColourClick);
        }
        PaletteButton.Click += new System.EventHandler(OnPaletteButtonClick);

        AlphaSeekBar.ProgressChanged += new System.EventHandler<Android.Widget.SeekBar.ProgressChangedEventArgs>(OnSeekBarProgressChanged);
        BlueSeekBar.ProgressChanged += new System.EventHandler<Android.Widget.SeekBar.ProgressChangedEventArgs>(OnSeekBarProgressChanged);
        RedSeekBar.ProgressChanged += new System.EventHandler<Android.Widget.SeekBar.ProgressChangedEventArgs>(OnSeekBarProgressChanged);
        HexEditText.TextChanged += new System.EventHandler<Android.Text.TextChangedEventArgs>(OnHexTextChanged);
        GreenSeekBar.ProgressChanged += new System.EventHandler<Android.Widget.SeekBar.ProgressChangedEventArgs>(OnSeekBarProgressChanged);
        CustomButton.Click += new System.EventHandler(OnCustomButtonClick);
    }

    /// <summary>
    /// Handles tasks before activity is destroyed.
    /// </summary>
    protected override void OnSaveInstanceState(Android.OS.Bundle outState)
    {
        // Only selectedColour and customMode are saved. Everything else is rebuilt from the intent
        // on the next OnCreate.
        base.OnSaveInstanceState(outState);
        outState.PutString(ResourceText.GetString(855573), selectedColour);
        outState.PutBoolean(ResourceText.GetString(855563), customMode);
    }

    /// <summary>
    /// Handles end of activity.
    /// </summary>
    public override void OnBackPressed()
    {
        // The result is set before the base call finishes the activity, so the caller receives it.
        // It carries null when the original colour was left chosen.
        Android.Content.Intent intent = new Android.Content.Intent();
        intent.PutExtra(ResourceText.GetString(856058), selectedColour);
        SetResult(Android.App.Result.Ok, intent);
        base.OnBackPressed();
    }

    void UpdateMode()
    {
        // The active mode's button gets SuccessColor with white text and the other gets light gray
        // with black text. The hidden panel is made Invisible, not Gone, so it still keeps its
        // layout space.
        Android.Graphics.Color color = ResultColors.SuccessColor;
        Android.Graphics.Color color2 = Android.Graphics.Color.LightGray;
        PaletteButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customMode ? color2 : color);
        PaletteButton.SetTextColor(customMode ? Android.Graphics.Color.Black : Android.Graphics.Color.White);
        CustomButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customMode ? color : color2);
        CustomButton.SetTextColor(customMode ? Android.Graphics.Color.White : Android.Graphics.Color.Black);
        PaletteLayout.Visibility = customMode ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
        CustomLayout.Visibility = customMode ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
    }

    void OnPaletteButtonClick(object sender, System.EventArgs e)
    {
        customMode = false;
        UpdateMode();
    }

    void OnCustomButtonClick(object sender, System.EventArgs e)
    {
        customMode = true;
        UpdateMode();
    }

    /// <summary>
    /// Sizes the grid for 12 columns across the full display width and centres it by splitting the
    /// leftover pixels between left and right padding.
    /// </summary>
    void SetUpColourGrid()
    {
        Android.Util.DisplayMetrics displayMetrics = Resources.DisplayMetrics;

        int widthPixels = displayMetrics.WidthPixels;
        int num = widthPixels / 12;
        ColourGrid.SetColumnWidth(num);
        // For a width of 1001 the column width is 83, and 12 × 83 = 996 leaves 5 pixels. That
        // gives 2 pixels of left padding and 3 of right. The same padding on OriginalColourLayout
        // lines the tile up with the grid.
        int num2 = widthPixels % num;
        int num3 = num2 / 2;
        int num4 = num2 - num3;
        ColourGrid.SetPadding(num3, 0, num4, 0);
        OriginalColourLayout.SetPadding(num3, 0, num4, 0);

        // Cells are 40 scaled-density units tall, so their height follows the user's font scale as
        // well as screen density.
        ColourGridAdapter adapter = new ColourGridAdapter(this, paletteColours)
        {
            ItemWidth = num,
            ItemHeight = (int)(40f * displayMetrics.ScaledDensity)
        };
        ColourGrid.Adapter = adapter;
    }

    /// <summary>
    /// Describes scheme for item click.
    /// </summary>
    void OnColourGridItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // The click position indexes paletteColours directly, because the adapter was built from
        // that same array in the same order.
        Android.Graphics.Color color = paletteColours[e.Position];
        selectedColour = FormatColour(color);
        // Unchecks the original tile so it and a grid cell are not both marked. All four displays
        // are then updated from the clicked colour.
        if (hasOriginalColour)
        {
            originalColourView.Checked = false;
        }
        ShowColour(color);
        UpdateSeekBars(color);
        UpdateValueTexts(color);
        UpdateHexText(color);
    }

    /// <summary>
    /// Describes scheme for alternate colour states.
    /// </summary>
    void OnOriginalColourClick(object sender, System.EventArgs e)
    {
        // Null marks the original colour as the choice. OnBackPressed and UpdateSelection both
        // read it that way.
        selectedColour = null;
        originalColourView.Checked = true;
        // CheckedItemPosition is -1 when nothing is checked, so only an actual selection is
        // cleared.
        if (ColourGrid.CheckedItemPosition != -1)
        {
            ColourGrid.SetItemChecked(ColourGrid.CheckedItemPosition, false);
        }
        ShowColour(originalColour);
        UpdateSeekBars(originalColour);
        UpdateValueTexts(originalColour);
        UpdateHexText(originalColour);
    }

    /// <summary>
    /// Checks the grid colour or original colour that matches the current colour.
    /// </summary>
    void UpdateSelection()
    {
        // Clears both kinds of preset mark first, then sets at most one of them again.
        if (hasOriginalColour)
        {
            originalColourView.Checked = false;
        }
        if (ColourGrid.CheckedItemPosition != -1)
        {
            ColourGrid.SetItemChecked(ColourGrid.CheckedItemPosition, false);
        }
        // A null selection checks the original tile when it exists. When selectedColour holds text
        // equal to the original colour, the tile stays unchecked.
        if (selectedColour == null)
        {
            if (hasOriginalColour)
            {
                originalColourView.Checked = true;
            }
            return;
        }

        Android.Graphics.Color color = ParseColour(selectedColour);

        // IndexOf compares full Color values, alpha included. Every palette entry is built with
        // the three-argument constructor and so has alpha 255, which means a semi-transparent
        // colour such as 80 alpha never checks a grid cell.
        int num = Array.IndexOf<Android.Graphics.Color>(paletteColours, color);
        if (num != -1)
        {
            ColourGrid.SetItemChecked(num, true);
        }
    }

    /// <summary>
    /// Configures text display for alpha values.
    /// </summary>
    void UpdateAlphaVisibility()
    {
        // Gone removes the whole alpha row from the layout, unlike the Invisible used for the mode
        // panels.
        AlphaLabel.Visibility = alphaEnabled ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        AlphaSeekBar.Visibility = alphaEnabled ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        AlphaValueText.Visibility = alphaEnabled ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
    }

    /// <summary>
    /// Configures input filter on edit box.
    /// </summary>
    void UpdateHexFilter()
    {
        // Limits typing to the 8 or 6 characters that OnHexTextChanged parses as red, green, blue
        // and optionally alpha pairs.
        HexEditText.SetFilters(new Android.Text.IInputFilter[1] { new Android.Text.InputFilterLengthFilter(alphaEnabled ? 8 : 6) });
    }

    /// <summary>
    /// Switches display used for the current colour.
    /// </summary>
    void ShowColour(Android.Graphics.Color colour)
    {
        ColourPreview.SetBackgroundColor(colour);
    }

    /// <summary>
    /// Updates seekbars when the current colour is changed.
    /// </summary>
    void UpdateSeekBars(Android.Graphics.Color colour)
    {
        // Sets the guard so the four progress writes do not each fire OnSeekBarProgressChanged.
        // The guard is cleared once all four are written.
        updatingSeekBars = true;

        RedSeekBar.Progress = colour.R;
        GreenSeekBar.Progress = colour.G;
        BlueSeekBar.Progress = colour.B;
        AlphaSeekBar.Progress = colour.A;

        updatingSeekBars = false;
    }

    /// <summary>
    /// Updates text displays when the current colour is changed.
    /// </summary>
    void UpdateValueTexts(Android.Graphics.Color colour)
    {
        // Shows each channel in decimal, from 0 to 255.
        RedValueText.Text = colour.R.ToString();
        BlueValueText.Text = colour.B.ToString();
        GreenValueText.Text = colour.G.ToString();
        AlphaValueText.Text = colour.A.ToString();
    }

    /// <summary>
    /// Updates edit boxes with hex values.
    /// </summary>
    void UpdateHexText(Android.Graphics.Color colour)
    {
        // The format is picked from alphaEnabled, not from the colour's alpha, so with alpha
        // hidden only red, green and blue are written.
        updatingText = true;
        HexEditText.Text = alphaEnabled
            ? string.Format(ResourceText.GetString(856048), colour.R, colour.G, colour.B, colour.A)
            : string.Format(ResourceText.GetString(856027), colour.R, colour.G, colour.B);
        updatingText = false;
        // Resets any red error background left by an earlier invalid entry in OnHexTextChanged.
        HexEditText.SetBackgroundColor(Android.Graphics.Color.White);
    }

    /// <summary>
    /// Describes scheme for seekbar change.
    /// </summary>
    void OnSeekBarProgressChanged(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        // Skips events raised by UpdateSeekBars, which is already syncing the displays itself.
        if (updatingSeekBars)
        {
            return;
        }

        // Reads all four bars, including alpha when its row is hidden. That bar still holds the
        // alpha last written by UpdateSeekBars.
        Android.Graphics.Color color = new Android.Graphics.Color(RedSeekBar.Progress, GreenSeekBar.Progress, BlueSeekBar.Progress, AlphaSeekBar.Progress);
        ShowColour(color);
        UpdateValueTexts(color);
        // UpdateHexText raises its own guard, so this write does not come back through
        // OnHexTextChanged.
        UpdateHexText(color);
        selectedColour = FormatColour(color);
        // Moving the sliders onto an exact palette colour checks that cell, and any other value
        // clears the preset marks.
        UpdateSelection();
    }

    /// <summary>
    /// Describes scheme for hex input.
    /// </summary>
    void OnHexTextChanged(object sender, Android.Text.TextChangedEventArgs e)
    {
        // Skips the TextChanged event caused by UpdateHexText.
        if (updatingText)
        {
            return;
        }

        string text = e.Text.ToString();

        bool flag = false;
        // Only text of the full length is parsed. Shorter text leaves flag false, so the box turns
        // red while the user is still typing.
        if (text.Length == (alphaEnabled ? 8 : 6))
        {
            string text2 = text.Substring(0, 2);
            string text3 = text.Substring(2, 2);
            string text4 = text.Substring(4, 2);
            // With alpha disabled, the alpha pair comes from a resource string and is parsed as
            // hex like the other pairs.
            string text5 = alphaEnabled ? text.Substring(6, 2) : ResourceText.GetString(856012);
            // The && chain stops at the first pair that is not valid hex, which leaves flag false.
            // For example "FF8000" gives r 255, g 128 and b 0.
            if (byte.TryParse(text2, NumberStyles.HexNumber, null, out byte r)
                && byte.TryParse(text3, NumberStyles.HexNumber, null, out byte g)
                && byte.TryParse(text4, NumberStyles.HexNumber, null, out byte b)
                && byte.TryParse(text5, NumberStyles.HexNumber, null, out byte a))
            {
                flag = true;
                // The text box is not rewritten here, so the user's own text, including its letter
                // case, stays as typed.
                Android.Graphics.Color colour = new Android.Graphics.Color(r, g, b, a);
                ShowColour(colour);
                UpdateSeekBars(colour);
                UpdateValueTexts(colour);
                selectedColour = FormatColour(colour);
                UpdateSelection();
            }
        }

        // White marks text that parsed, red marks anything else. A red box leaves selectedColour
        // and the other displays unchanged.
        HexEditText.SetBackgroundColor(flag ? Android.Graphics.Color.White : Android.Graphics.Color.Red);
    }

    /// <summary>
    /// Converts a hex string to a colour.
    /// </summary>
    static Android.Graphics.Color ParseColour(string hex)
    {
        // Throws ArgumentNullException for null and ArgumentException for any length other than 6
        // or 8. byte.Parse throws FormatException for a pair that is not hex.
        if (hex == null)
        {
            throw new System.ArgumentNullException(ResourceText.GetString(856001));
        }
        if (hex.Length != 6 && hex.Length != 8)
        {
            throw new System.ArgumentException(ResourceText.GetString(856003), ResourceText.GetString(856001));
        }

        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        // Six digits give an opaque colour with alpha 255. For example "FF000080" gives r 255, g
        // 0, b 0 and a 128.
        byte a = (hex.Length == 8) ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Android.Graphics.Color(r, g, b, a);
    }

    /// <summary>
    /// Converts a colour to a hex colour.
    /// </summary>
    static string FormatColour(Android.Graphics.Color colour)
    {
        // Opaque colours use the three-value format and others use the four-value one. The output
        // is read back by ParseColour in OnCreate and UpdateSelection, so both formats must
        // produce 6 or 8 hex digits.
        if (colour.A != 255)
        {
            return string.Format(ResourceText.GetString(855961), colour.R, colour.G, colour.B, colour.A);
        }
        return string.Format(ResourceText.GetString(855936), colour.R, colour.G, colour.B);
    }

    /// <summary>
    /// Shared by the adapter and OnColourGridItemClick, so a grid position equals an index into
    /// this array. Every entry has alpha 255, and reordering it changes which colour each cell
    /// returns.
    /// </summary>
    static Android.Graphics.Color[] paletteColours = new Android.Graphics.Color[]
    {
    new Android.Graphics.Color(8, 41, 56),
    new Android.Graphics.Color(2, 21, 67),
    new Android.Graphics.Color(13, 2, 44),
    new Android.Graphics.Color(33, 2, 46),
    new Android.Graphics.Color(41, 2, 21),
    new Android.Graphics.Color(71, 2, 2),
    new Android.Graphics.Color(70, 19, 3),
    new Android.Graphics.Color(66, 39, 4),
    new Android.Graphics.Color(66, 46, 5),
    new Android.Graphics.Color(83, 79, 10),
    new Android.Graphics.Color(62, 65, 12),
    new Android.Graphics.Color(29, 45, 13),
    new Android.Graphics.Color(18, 60, 81),
    new Android.Graphics.Color(10, 34, 100),
    new Android.Graphics.Color(20, 5, 64),
    new Android.Graphics.Color(48, 9, 69),
    new Android.Graphics.Color(66, 8, 31),
    new Android.Graphics.Color(109, 6, 6),
    new Android.Graphics.Color(102, 29, 6),
    new Android.Graphics.Color(101, 57, 9),
    new Android.Graphics.Color(99, 67, 10),
    new Android.Graphics.Color(122, 116, 20),
    new Android.Graphics.Color(91, 99, 19),
    new Android.Graphics.Color(43, 70, 23),
    new Android.Graphics.Color(31, 90, 122),
    new Android.Graphics.Color(21, 49, 151),
    new Android.Graphics.Color(32, 13, 96),
    new Android.Graphics.Color(76, 16, 102),
    new Android.Graphics.Color(99, 15, 44),
    new Android.Graphics.Color(162, 17, 13),
    new Android.Graphics.Color(153, 43, 15),
    new Android.Graphics.Color(150, 86, 18),
    new Android.Graphics.Color(148, 104, 21),
    new Android.Graphics.Color(182, 176, 36),
    new Android.Graphics.Color(138, 152, 34),
    new Android.Graphics.Color(64, 104, 35),
    new Android.Graphics.Color(44, 122, 162),
    new Android.Graphics.Color(31, 67, 201),
    new Android.Graphics.Color(42, 22, 128),
    new Android.Graphics.Color(101, 26, 140),
    new Android.Graphics.Color(132, 20, 63),
    new Android.Graphics.Color(215, 26, 22),
    new Android.Graphics.Color(204, 60, 22),
    new Android.Graphics.Color(199, 113, 27),
    new Android.Graphics.Color(198, 140, 31),
    new Android.Graphics.Color(242, 233, 51),
    new Android.Graphics.Color(183, 200, 47),
    new Android.Graphics.Color(87, 140, 46),
    new Android.Graphics.Color(56, 147, 205),
    new Android.Graphics.Color(39, 78, 250),
    new Android.Graphics.Color(59, 30, 161),
    new Android.Graphics.Color(132, 36, 173),
    new Android.Graphics.Color(165, 25, 76),
    new Android.Graphics.Color(241, 41, 34),
    new Android.Graphics.Color(242, 83, 32),
    new Android.Graphics.Color(245, 153, 38),
    new Android.Graphics.Color(246, 187, 43),
    new Android.Graphics.Color(254, 251, 75),
    new Android.Graphics.Color(209, 233, 65),
    new Android.Graphics.Color(103, 172, 57),
    new Android.Graphics.Color(72, 187, 249),
    new Android.Graphics.Color(51, 115, 249),
    new Android.Graphics.Color(74, 46, 226),
    new Android.Graphics.Color(172, 52, 235),
    new Android.Graphics.Color(218, 38, 104),
    new Android.Graphics.Color(242, 74, 71),
    new Android.Graphics.Color(244, 111, 64),
    new Android.Graphics.Color(246, 164, 63),
    new Android.Graphics.Color(248, 192, 66),
    new Android.Graphics.Color(253, 246, 102),
    new Android.Graphics.Color(222, 236, 95),
    new Android.Graphics.Color(136, 203, 85),
    new Android.Graphics.Color(79, 205, 250),
    new Android.Graphics.Color(99, 149, 251),
    new Android.Graphics.Color(114, 58, 249),
    new Android.Graphics.Color(196, 64, 249),
    new Android.Graphics.Color(228, 90, 141),
    new Android.Graphics.Color(244, 119, 114),
    new Android.Graphics.Color(245, 147, 110),
    new Android.Graphics.Color(246, 186, 107),
    new Android.Graphics.Color(249, 208, 107),
    new Android.Graphics.Color(254, 250, 139),
    new Android.Graphics.Color(230, 241, 132),
    new Android.Graphics.Color(164, 216, 126),
    new Android.Graphics.Color(137, 222, 251),
    new Android.Graphics.Color(153, 184, 252),
    new Android.Graphics.Color(160, 119, 250),
    new Android.Graphics.Color(216, 123, 251),
    new Android.Graphics.Color(238, 145, 179),
    new Android.Graphics.Color(246, 163, 160),
    new Android.Graphics.Color(248, 183, 157),
    new Android.Graphics.Color(250, 209, 156),
    new Android.Graphics.Color(251, 222, 157),
    new Android.Graphics.Color(254, 251, 176),
    new Android.Graphics.Color(239, 246, 173),
    new Android.Graphics.Color(195, 229, 168),
    new Android.Graphics.Color(193, 237, 252),
    new Android.Graphics.Color(202, 219, 252),
    new Android.Graphics.Color(207, 189, 252),
    new Android.Graphics.Color(235, 188, 252),
    new Android.Graphics.Color(246, 200, 217),
    new Android.Graphics.Color(250, 210, 208),
    new Android.Graphics.Color(251, 219, 207),
    new Android.Graphics.Color(252, 232, 205),
    new Android.Graphics.Color(253, 238, 205),
    new Android.Graphics.Color(254, 252, 216),
    new Android.Graphics.Color(246, 249, 213),
    new Android.Graphics.Color(216, 232, 203),
    new Android.Graphics.Color(237, 250, 255),
    new Android.Graphics.Color(241, 245, 255),
    new Android.Graphics.Color(242, 236, 254),
    new Android.Graphics.Color(250, 236, 254),
    new Android.Graphics.Color(254, 239, 244),
    new Android.Graphics.Color(254, 242, 241),
    new Android.Graphics.Color(254, 245, 241),
    new Android.Graphics.Color(254, 248, 241),
    new Android.Graphics.Color(254, 250, 240),
    new Android.Graphics.Color(255, 254, 243),
    new Android.Graphics.Color(253, 254, 243),
    new Android.Graphics.Color(247, 253, 244),
    new Android.Graphics.Color(255, 255, 255),
    new Android.Graphics.Color(230, 230, 230),
    new Android.Graphics.Color(205, 205, 205),
    new Android.Graphics.Color(179, 179, 179),
    new Android.Graphics.Color(154, 154, 154),
    new Android.Graphics.Color(128, 128, 128),
    new Android.Graphics.Color(102, 102, 102),
    new Android.Graphics.Color(77, 77, 77),
    new Android.Graphics.Color(52, 52, 52),
    new Android.Graphics.Color(26, 26, 26),
    new Android.Graphics.Color(0, 0, 0),
    new Android.Graphics.Color(239, 239, 244)
    };

    /// <summary>
    /// Collects colours to display.
    /// </summary>
    class ColourGridAdapter : ItemListAdapter<Android.Graphics.Color>
    {
        /// <summary>
        /// Set by SetUpColourGrid to the computed column width. It is 100 until then.
        /// </summary>
        public int ItemWidth
        {
            get
            {
                return itemWidth;
            }

            set
            {
                itemWidth = value;
            }
        }

        /// <summary>
        /// Set by SetUpColourGrid to 40 scaled-density units. It is 100 until then.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }

            set
            {
                itemHeight = value;
            }
        }

        int itemWidth = 100;

        int itemHeight = 100;

        public ColourGridAdapter(Android.Content.Context context) : base(context)
        {
        }

        public ColourGridAdapter(Android.Content.Context context, System.Collections.Generic.IEnumerable<Android.Graphics.Color> colours) : base(context, colours)
        {
        }

        /// <summary>
        /// Reuses a recycled view when the grid passes one. The cast holds because this adapter
        /// only ever creates CheckableColorView items.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            DrareTo.CheckableColorView checkableColorView = (DrareTo.CheckableColorView)convertView;
            if (checkableColorView == null)
            {
                checkableColorView = new DrareTo.CheckableColorView(Context);
            }
            // Layout parameters and colour are set again on every call, because a recycled view
            // may still carry another position's colour.
            checkableColorView.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(ItemWidth, ItemHeight);
            checkableColorView.Color = this[position];
            return checkableColorView;
        }
    }
}
