/*
 * Lets the user type a comment, choose portrait or landscape, and on save turn the text into a
 * comment string sized for the device in that orientation. The string is handed out through
 * ResultReady. The mode field is the shared state: the two mode buttons set it and recolour
 * themselves, and the save handler reads it to orient the bounds. The save button is enabled only
 * while the text is non-empty, and this is rechecked on every text change. All handlers are
 * attached in ViewDidLoad, after the button states have been initialised.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;
using System;

class TextEntryController : HudViewControllerBase
{
    /// <summary>
    /// This holds the enum default until a mode button is clicked. If that default is neither
    /// Portrait nor Landscape, UpdateModeButtons leaves both tints as laid out.
    /// </summary>
    private EditMode mode;
    private View contentView;
    private TextView commentText;
    private ImageButton portraitButton;
    private ImageButton landscapeButton;
    private Button saveButton;

    protected override int LayoutId
    {
        get
        {
            return Resource.Layout.text_entry_screen;
        }
    }

    protected override int ToolbarId
    {
        get
        {
            return Resource.Id.screen_toolbar;
        }
    }

    [Bind(Resource.Id.content_view)]
    private View ContentView
    {
        get { return contentView; }
        set { contentView = value; }
    }

    [Bind(Resource.Id.comment_text)]
    private TextView CommentText
    {
        get { return commentText; }
        set { commentText = value; }
    }

    [Bind(Resource.Id.portrait_button)]
    private ImageButton PortraitButton
    {
        get { return portraitButton; }
        set { portraitButton = value; }
    }

    [Bind(Resource.Id.landscape_button)]
    private ImageButton LandscapeButton
    {
        get { return landscapeButton; }
        set { landscapeButton = value; }
    }

    [Bind(Resource.Id.save_button)]
    private Button SaveButton
    {
        get { return saveButton; }
        set { saveButton = value; }
    }

    public event EventHandler<string> ResultReady;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(122167);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);
        // The button states are set before the handlers are attached, so the screen opens matching
        // the current mode and text.
        UpdateModeButtons();
        UpdateButtons();
        CommentText.TextChanged += OnTextChanged;
        PortraitButton.Click += OnPortraitClick;
        LandscapeButton.Click += OnLandscapeClick;
        SaveButton.Click += OnSaveClick;
    }

    private void OnTextChanged(Object sender, TextChangedEventArgs args)
    {
        UpdateButtons();
    }

    private void OnPortraitClick(Object sender, EventArgs args)
    {
        mode = EditMode.Portrait;
        UpdateModeButtons();
    }

    private void OnLandscapeClick(Object sender, EventArgs args)
    {
        mode = EditMode.Landscape;
        UpdateModeButtons();
    }

    private void UpdateModeButtons()
    {
        // The selected button is tinted with the theme's colorPrimaryDark, and the other button
        // with a fixed light grey.
        Color selectedColor = ThemeResolver.ResolveColor(Theme, Android.Resource.Attribute.ColorPrimaryDark);
        Color unselectedColor = Color.LightGray;

        if (mode == EditMode.Portrait)
        {
            PortraitButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColor);
            LandscapeButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(unselectedColor);
        } else if (mode == EditMode.Landscape)
        {
            PortraitButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(unselectedColor);
            LandscapeButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColor);
        }
    }

    private void UpdateButtons()
    {
        // Any character counts, including whitespace, so text made only of spaces still enables
        // saving.
        SaveButton.Enabled = CommentText.Text.Length > 0;
    }

    private void OnSaveClick(Object sender, EventArgs args)
    {
        DisplayMetrics displayMetrics = Activity.Resources.DisplayMetrics;
        int textSize = 30;

        Rect unscaledDeviceBounds = UnscaledDeviceBounds(mode);
        // The pixel bounds are divided by ScaledDensity and truncated. For example, 1080 px at
        // ScaledDensity 2.75 gives 392.7, which becomes 392.
        int width = (int)(unscaledDeviceBounds.Width() / displayMetrics.ScaledDensity);
        int height = (int)(unscaledDeviceBounds.Height() / displayMetrics.ScaledDensity);

        string displayName = SettingsManager.Instance.CurrentVehicle.DisplayName;
        EcuInfo2 ecmEntry = SettingsManager.Instance.CurrentVehicle.EcmEntry;

        // With no ECM entry, an empty array is passed instead of null.
        LogParam[] logParams =
            ecmEntry != null ? SettingsManager.Instance.GetLogParams(ecmEntry) : new LogParam[0];

        string text = CommentText.Text;
        string addComment = BlockWriter.BuildComment(width, height, textSize, text, mode, displayName, logParams);

        // The handler is copied to a local before the null check, so an unsubscribe between the
        // check and the call cannot leave it null. With no subscriber, the built comment is
        // discarded.
        EventHandler<string> handler = ResultReady;
        if (null == handler) return;
        handler(this, addComment);
    }

    private Rect UnscaledDeviceBounds(EditMode editMode)
    {
        Rect windowBounds = UnprojectedWindowMetrics();
        int width = windowBounds.Width();
        int height = windowBounds.Height();

        if (editMode == EditMode.Landscape) {
            // The sides are swapped when needed, so landscape always has width >= height and
            // portrait has height >= width, whatever the current rotation. For example, a
            // 1080x2340 window in landscape mode yields a 2340x1080 rect.
            return width >= height ? new Rect(0, 0, width, height) : new Rect(0, 0, height, width);
        }

        return height >= width ? new Rect(0, 0, width, height) : new Rect(0, 0, height, width);
    }

    private Rect UnprojectedWindowMetrics()
    {
        int width;
        int height;

        // On API level 30 (R) and above, the current window metrics are used. Older levels read
        // the default display's real metrics instead.
        if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.R)
        {
            var windowMetrics = Activity.WindowManager.CurrentWindowMetrics;
            width = windowMetrics.Bounds.Width();
            height = windowMetrics.Bounds.Height();

        } else
        {
            DisplayMetrics realSize = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetRealMetrics(realSize);
            width = realSize.WidthPixels;
            height = realSize.HeightPixels;
        }

        return new Rect(0, 0, width, height);
    }

}
