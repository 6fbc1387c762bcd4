using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidHUD;
using EvbeFen.Android.Viewtiful;
using Google.Android.Material.AppBar;
using System;
using System.Diagnostics;
using System.Reflection;

/// <summary>
/// Viewtiful ViewController.
/// </summary>
internal abstract class HudViewControllerBase : ViewController
{
    /// <summary>
    /// Whether the flag for keeping the screen on is being added, or
    /// removed.
    /// </summary>
    /// <remarks>
    /// There is only 1 per app. 
    /// </remarks>
    private static bool keepScreenOn = false;

    /// <summary>
    /// A string resource of the app.
    /// </summary>
    protected string GetString(int resId) => AndroidHelper.GetString(resId);

    /// <summary>
    /// The app's resources, as the screens read them.
    /// </summary>
    protected Android.Content.Res.Resources Resources => Android.App.Application.Context.Resources;

    /// <summary>
    /// Whether the "<see cref="AndHUD"/> is being shown or not.
    /// </summary>
    private bool isHudShown;

    /// <summary>
    /// The caption to show in the "<see cref="AndHUD"/>.
    /// </summary>
    private string hudCaption = "";

    /// <summary>
    /// The animation for the "<see cref="AndHUD"/>.
    /// </summary>
    private int hudAnimation;

    /// <summary>
    /// The colour set of the current tuner's theme.
    /// </summary>
    private ThemeColorSet currentTheme;

    /// <summary>
    /// Whether a progress HUD has been requested, or not.
    /// </summary>
    private bool isLoading = false;

    /// <summary>
    /// Whether the user has Back disabled, or not.
    /// </summary>
    private bool isBackBlocked;

    /// <summary>
    /// Current theme data: Primary.
    /// </summary>
    private Android.Graphics.Color primaryColor;

    /// <summary>
    /// Current theme data: Secondary.
    /// </summary>
    private Android.Graphics.Color secondaryColor;

    /// <summary>
    /// Current theme data: Tertiary.
    /// </summary>
    private Android.Graphics.Color tertiaryColor;

    /// <summary>
    /// Gets or sets <see cref="ThemeColorSet"/>.
    /// </summary>
    /// <value>Default value is <see langword="null"/>.</value>
    protected ThemeColorSet CurrentTheme
    {
        get
        {
            return this.currentTheme;
        }

        set
        {
            this.currentTheme = value;
        }
    }

    /// <summary>
    /// Gets whether a progress HUD has been requested, or not.
    /// </summary>
    /// <value>
    /// The default value is <see langword="false"/>.
    /// </value>
    protected bool IsLoading
    {
        get
        {
            return this.isLoading;
        }

        private set
        {
            this.isLoading = value;
        }
    }

    /// <summary>
    /// Gets or sets whether the user can press the Back button, or not.
    /// </summary>
    /// <value>
    /// 
    /// <list type="bullet">
    ///     <item>
    ///     <term><see langword="true"/></term>
    ///     <description>
    ///     The user cannot press the Back button.
    ///     </description>
    ///     </item>
    ///     <item>
    ///     <term><see langword="false"/></term>
    ///     <description>
    ///     The user can press the Back button.
    ///     </description>
    ///     </item>
    /// </list>
    /// The default value is <see langword="false"/>.
    /// 
    /// <para>
    /// NOTE: Blocking the Back button doesn't physically disable the button,
    /// so when the user presses it, then nothing obvious will happen.
    /// </para>
    /// </value>
    public bool IsBackBlocked
    {
        get
        {
            return this.isBackBlocked;
        }

        protected set
        {
            this.isBackBlocked = value;
        }
    }

    /// <summary>
    /// Gets the Primary color.
    /// </summary>
    /// <value>Android.Graphics.Color</value>
    public Android.Graphics.Color PrimaryColor
    {
        get
        {
            return this.primaryColor;
        }

        private set
        {
            this.primaryColor = value;
        }
    }

    /// <summary>
    /// Gets the Secondary color.
    /// </summary>
    /// <value>Android.Graphics.Color</value>
    public Android.Graphics.Color SecondaryColor
    {
        get
        {
            return this.secondaryColor;
        }

        private set
        {
            this.secondaryColor = value;
        }
    }

    /// <summary>
    /// Gets the Tertiary color.
    /// </summary>
    /// <value>Android.Graphics.Color</value>
    public Android.Graphics.Color TertiaryColor
    {
        get
        {
            return this.tertiaryColor;
        }

        private set
        {
            this.tertiaryColor = value;
        }
    }

    /// <summary>
    /// Initialise this ViewController.
    /// </summary>
    public override void Init()
    {
        base.Init();
        this.CurrentTheme = ((ApplicationHost)this.Activity.Application).CurrentTheme;
    }

    /// <summary>
    /// Set up the toolbar insets and read the theme colors.
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        // The insets listener is installed only when the toolbar sits inside an AppBarLayout.
        if (this.Toolbar != null && this.Toolbar.Parent is AppBarLayout)
        {
            this.Toolbar.SetOnApplyWindowInsetsListener(new InsetsPaddingListener());
        }

        this.PrimaryColor = ThemeResolver.ResolveColor(this.Theme, Resource.Attribute.warningTextColor);
        this.SecondaryColor = ThemeResolver.ResolveColor(this.Theme, Android.Resource.Attribute.TextColorPrimary);
        this.TertiaryColor = ThemeResolver.ResolveColor(this.Theme, Android.Resource.Attribute.TextColorSecondary);
    }

    /// <summary>
    /// Re-apply the screen flag and the HUD state.
    /// </summary>
    public override void ViewDidAttachToActivity()
    {
        base.ViewDidAttachToActivity();
        // The flag is static and shared, so each controller that attaches re-applies it to
        // whichever window it now uses.
        this.ApplyKeepScreenOn();
        this.UpdateHud();
    }

    /// <summary>
    /// Dismiss the HUD before detaching.
    /// </summary>
    public override void ViewWillDetachFromActivity()
    {
        // For certain, we no longer need this
        AndHUD.Shared.Dismiss(this.Activity);
        // The HUD is dismissed before the base detach, while this.Activity is still available. The
        // stored state is kept, so the HUD comes back on the next attach if it was showing.
        base.ViewWillDetachFromActivity();
    }

    /// <summary>
    /// Trace the screen that is appearing.
    /// </summary>
    /// <param name="animated"></param>
    public override void ViewWillAppear(
        bool animated)
    {
        base.ViewWillAppear(
            animated);

        Trace.TraceInformation(
              StringTable.GetString(83540)
            + this.Title
            + StringTable.GetString(83582)
            + this.GetType().Name
            + StringTable.GetString(83564));
    }

    /// <summary>
    /// Tint the icons of the created menu items.
    /// </summary>
    /// <param name="menu"></param>
    public override bool CreateOptionsMenu(
        IMenu menu)
    {
        var createdItems =
            base.CreateOptionsMenu(
                menu);

        // When the base reports no menu, the items are left untinted.
        if (!createdItems)
        {
            return createdItems;
        }

        var actionbar = this.Activity.SupportActionBar;

        if (menu != null
            && actionbar != null)
        {
            // The colour is taken from the action bar's themed context, not the screen's theme, so
            // the icons match the toolbar.
            var iconTintColor =
                ThemeResolver.ResolveColor(
                    actionbar.ThemedContext.Theme,
                    Android.Resource.Attribute.ColorControlNormal);

            for (int i = 0; i < menu.Size(); i++)
            {
                var icon = menu.GetItem(i)?.Icon;

                if (icon == null)
                {
                    continue;
                }

                // Mutate stops the tint from spreading to other users of the same drawable
                // resource.
                icon = icon.Mutate();
                icon.SetTint(iconTintColor);
            }
        }

        return createdItems;
    }

    #region dialog methods
    /// <summary>
    /// Show a message in an alert dialog with the default title.
    /// </summary>
    /// <param name="string_message"></param>
    public void ShowMessage(
        string string_message)
    {
        this.ShowAlert(
            StringTable.GetString(83683),
            string_message);
    }

    /// <summary>
    /// Show an alert dialog with a single positive button.
    /// </summary>
    /// <param name="string_title"></param>
    /// <param name="string_message"></param>
    public void ShowAlert(
        string string_title,
        string string_message)
    {
        // This throws if neither this controller nor a navigation controller can supply an
        // activity.
        var c = this.GetContextActivity();

        var builder =
            new AndroidX.AppCompat.App.AlertDialog.Builder(c)
            .SetTitle(
                string_title)
            .SetMessage(
                string_message);

        var message = StringTable.GetString(83229);

        // One handler delegate is cached in a static field and shared by every alert. The empty
        // handler relies on the dialog closing itself when the button is pressed.
        var callback = HudViewControllerBase.ClickHandler.PositiveClickHandler;

        if (callback is null)
        {
            callback =
                new EventHandler<DialogClickEventArgs>(
                    HudViewControllerBase.ClickHandler.Instance.OnPositiveClick);

            HudViewControllerBase.ClickHandler.PositiveClickHandler =
                callback;
        }

        AndroidX.AppCompat.App.AlertDialog dialog =
            builder.SetPositiveButton(
                message,
                callback)
            .Create();

        dialog.Show();
    }
    #endregion dialog methods

    #region methods
    /// <summary>
    /// Show a placid progress HUD.
    /// </summary>
    public void ShowLoading() =>
        this.ShowProgress(
            "",
            -1);

    /// <summary>
    /// Show a placid progress HUD.
    /// </summary>
    /// <param name="string_message"></param>
    public void ShowLoadingWithMessage(
        string string_message)
    {
        this.ShowProgress(
            string_message ?? "",
            -1);
    }

    /// <summary>
    /// Show a progress HUD.
    /// </summary>
    /// <param name="string_message"></param>
    /// <param name="int_animation"></param>
    public void ShowProgress(
        string string_message,
        int int_animation)
    {
        // The HUD state is stored before UpdateHud, so a call made while detached is not lost.
        // ViewDidAttachToActivity replays it later through UpdateHud.
        this.isHudShown = true;
        this.hudCaption = string_message ?? "";
        this.hudAnimation = int_animation;

        this.UpdateHud();

        // IsLoading is set only after UpdateHud has run. Code that reads it during the HUD call
        // still sees the earlier value.
        this.IsLoading = true;
    }

    /// <summary>
    /// Show a success message.
    /// </summary>
    /// <param name="string_message"></param>
    public void ShowSuccess(
        string string_message)
    {
        if (this.IsAttachedToActivity == false)
        {
            throw
                new InvalidOperationException(
                    StringTable.GetString(83226));
        }

        AndHUD.Shared.ShowSuccess(
            this.Activity,
            string_message,
            MaskType.None,
            TimeSpan.FromSeconds(2));

        // ShowSuccess shows its own timed HUD, so the stored state is cleared without calling
        // UpdateHud. Calling UpdateHud here would dismiss the success overlay at once.
        this.isHudShown = false;
        this.hudCaption = "";
        // -1 is the same animation value that ShowLoading passes, so a cleared state matches a
        // plain loading HUD if it is shown again.
        this.hudAnimation = -1;
        this.IsLoading = false;
    }

    /// <summary>
    /// Show an error.
    /// </summary>
    /// <param name="string_message"></param>
    public void ShowError(
        string string_message)
    {
        if (string.IsNullOrWhiteSpace(
                string_message))
        {
            return;
        }

        // Integer division gives one second per 20 characters, clamped to 2..10 below. For
        // example, 30 characters gives 1, raised to 2; 100 gives 5; 400 gives 20, capped at 10.
        int seconds =
            string_message.Length
            / 20;

        if (seconds < 2)
        {
            seconds = 2;
        }
        if (seconds > 10)
        {
            seconds = 10;
        }

        if (this.IsAttachedToActivity == false)
        {
            throw
                new InvalidOperationException(
                    StringTable.GetString(83267));
        }

        AndHUD.Shared.ShowError(
            this.Activity,
            string_message,
            MaskType.None,
            TimeSpan.FromSeconds(
                seconds));

        // As in ShowSuccess, the state is cleared without UpdateHud so the error overlay stays for
        // its full duration.
        this.isHudShown = false;
        this.hudCaption = "";
        this.hudAnimation = -1;
        this.IsLoading = false;
    }

    /// <summary>
    /// Hide the progress HUD.
    /// </summary>
    public void HideHud()
    {
        this.isHudShown = false;
        this.hudCaption = "";
        this.hudAnimation = -1;
        this.IsLoading = false;

        this.UpdateHud();
    }

    /// <summary>
    /// Show or dismiss the HUD according to the current state.
    /// </summary>
    private void UpdateHud()
    {
        // While detached, only the stored state changes. The HUD catches up when the view attaches
        // again.
        if (this.IsAttachedToActivity == false)
        {
            return;
        }

        if (this.isHudShown)
        {
            // MaskType.Clear is used for progress, while success and error use MaskType.None. Only
            // the progress HUD is shown with a mask.
            AndHUD.Shared.Show(
                this.Activity,
                this.hudCaption
                    ?? "",
                this.hudAnimation,
                MaskType.Clear);

            return;
        }

        AndHUD.Shared.Dismiss(
            this.Activity);
    }

    /// <summary>
    /// Honour the BackPressed setting
    /// </summary>
    /// <returns></returns>
    public override bool BackPressed()
    {
        // Returning true reports Back as handled, so nothing happens when it is pressed.
        if (this.IsBackBlocked)
        {
            return true;
        }
        return base.BackPressed();
    }

    /// <summary>
    /// Vibrate the device briefly.
    /// </summary>
    public void Vibrate()
    {
        Vibrator vibrator;
        // On Android 12 (S) and later, the vibrator comes from VibratorManager. Earlier versions
        // get the service directly.
        if (Build.VERSION.SdkInt
            >= BuildVersionCodes.S)
        {
            vibrator =
                ((VibratorManager)this.ApplicationContext.GetSystemService(
                        StringTable.GetString(83397)))
                    .DefaultVibrator;
        }
        else
        {
            vibrator =
                (Vibrator)this.ApplicationContext.GetSystemService(
                    StringTable.GetString(83066));
        }

        if (Build.VERSION.SdkInt
            >= BuildVersionCodes.O)
        {
            // -1 asks for the device's default amplitude.
            vibrator.Vibrate(
                VibrationEffect.CreateOneShot(
                    200L,
                    -1));
        }
        else
        {
            vibrator.Vibrate(200L);
        }
    }
    #endregion methods

    #region protected methods

    /// <summary>
    /// Convert dp to pixels.
    /// </summary>
    /// <param name="int_dp"></param>
    protected int ToPixels(
        int int_dp)
    {
        return this.Scale(
            this.GetDensity(),
            int_dp);
    }

    /// <summary>
    /// Convert pixels to dp.
    /// </summary>
    /// <param name="int_pixels"></param>
    protected int ToDip(
        int int_pixels)
    {
        // The reciprocal of the density is used, so 26 px at 2.625 gives 9.9, plus 0.5 is 10.4, so
        // 10 dp. Going there and back can be off by one.
        return this.Scale(
            1.0f / this.GetDensity(),
            int_pixels);
    }

    /// <summary>
    /// Convert a rectangle in dp to pixels.
    /// </summary>
    /// <param name="rect"></param>
    protected Rect ToPixelRect(
        Rect rect)
    {
        // The density is read once, so all four edges use the same scale.
        float float_dpScale = this.GetDensity();

        return new Rect()
        {
            Left =
                    this.Scale(
                        float_dpScale,
                        rect.Left),
            Top =
                    this.Scale(
                        float_dpScale,
                        rect.Top),
            Right =
                    this.Scale(
                        float_dpScale,
                        rect.Right),
            Bottom =
                    this.Scale(
                        float_dpScale,
                        rect.Bottom)
        };
    }

    /// <summary>
    /// Convert a rectangle in pixels to dp.
    /// </summary>
    /// <param name="rect"></param>
    protected Rect ToDipRect(
        Rect rect)
    {
        float float_dpScale =
            1.0f / this.GetDensity();

        return new Rect()
        {
            Left =
                    this.Scale(
                        float_dpScale,
                        rect.Left),
            Top =
                    this.Scale(
                        float_dpScale,
                        rect.Top),
            Right =
                    this.Scale(
                        float_dpScale,
                        rect.Right),
            Bottom =
                    this.Scale(
                        float_dpScale,
                        rect.Bottom)
        };
    }
    #endregion protected methods

    #region private methods
    /// <summary>
    /// Scale a value and round it to the nearest integer.
    /// </summary>
    /// <param name="float_dpScale"></param>
    /// <param name="int_value"></param>
    private int Scale(
        float float_dpScale,
        int int_value)
    {
        // Adding 0.5 and truncating rounds to the nearest integer for values that are not
        // negative. For example, 10 dp at a density of 2.625 gives 26.25, plus 0.5 is 26.75, so
        // 26. Negative values round toward zero instead, so -10 at the same density gives -25.
        return (int)((int_value * float_dpScale) + 0.5f);
    }

    /// <summary>
    /// Get the scaled density of the display.
    /// </summary>
    private float GetDensity()
    {
        // When detached, the navigation controller's activity is used if it is attached. Otherwise
        // this throws, so the dp conversions need one of the two to be attached.
        var metrics =
            this.IsAttachedToActivity is false
            ? this.NavigationController?.IsAttachedToActivity
                is true
                ? this.NavigationController.Activity.Resources.DisplayMetrics
                : throw new Exception(StringTable.GetString(83090))
            : this.Activity.Resources.DisplayMetrics;

        // ScaledDensity includes the user's font scale, so these conversions follow text size as
        // well as screen density.
        return metrics.ScaledDensity;
    }

    /// <summary>
    /// Enable or disable the flag to prevent the screen from closing.
    /// Warning: This will effect all ViewControllers
    /// </summary>
    /// <param name="bool_force">
    /// true to add the flag,
    /// false to remove the flag.
    /// </param>
    protected void SetKeepScreenOn(bool bool_force)
    {
        // Returning early when the value is unchanged means the window flags are only touched on a
        // real change. A window that was never given the flag is not fixed by calling again with
        // the same value.
        if (bool_force == keepScreenOn)
        {
            return;
        }

        // The static value is written before ApplyKeepScreenOn, which can throw. If it throws, the
        // new value is kept anyway and is applied on the next attach.
        keepScreenOn = bool_force;

        ApplyKeepScreenOn();
    }

    #region private method
    /// <summary>
    /// Add or clear the keep-screen-on flag of the window.
    /// </summary>
    private void ApplyKeepScreenOn()
    {
        // When this controller has no window of its own, the navigation controller's window is
        // used. If neither exists, it throws.
        var window =
            this.Window
            ?? this.NavigationController?.Window;

        if (window is null)
        {
            throw
                new Exception(
                    StringTable.GetString(83192));
        }

        if (keepScreenOn)
        {
            window.AddFlags(
                WindowManagerFlags.KeepScreenOn);

            return;
        }

        window.ClearFlags(
            WindowManagerFlags.KeepScreenOn);
    }

    /// <summary>
    /// Get the activity of this, or of its navigation controller.
    /// </summary>
    private AppCompatActivity GetContextActivity()
    {
        return this.IsAttachedToActivity
            ? this.Activity
            : this.NavigationController is not null
                ? this.NavigationController.Activity
                : throw
                    new Exception(
                        StringTable.GetString(84788));
    }
    #endregion private method
    #endregion private methods

    #region subclasses
    /// <summary>
    /// Pads the view by the side insets of the system bars in landscape.
    /// </summary>
    private class InsetsPaddingListener
        : Java.Lang.Object
        , View.IOnApplyWindowInsetsListener
    {
        public WindowInsets OnApplyWindowInsets(View v, WindowInsets insets)
        {
            // Padding is set only in landscape. A change back to portrait leaves any earlier side
            // padding in place.
            if (v.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                if (Build.VERSION.SdkInt
                    >= BuildVersionCodes.R)
                {
                    var statusBarInsets =
                        insets.GetInsets(
                            WindowInsets.Type.SystemBars());

                    // Top and bottom padding are always set to 0, so only the left and right
                    // insets are applied.
                    v.SetPadding(
                        statusBarInsets.Left,
                        0,
                        statusBarInsets.Right,
                        0);
                }
                else
                {
                    v.SetPadding(
                        insets.SystemWindowInsetLeft,
                        0,
                        insets.SystemWindowInsetRight,
                        0);
                }
            }

            // The insets are returned unchanged, so child views still receive them.
            return insets;
        }
    }
    #endregion subclasses

    #region class interfaces
    /// <summary>
    /// Holds the cached handler for the positive dialog button.
    /// </summary>
    [Serializable]
    private sealed class ClickHandler
    {
        /// <summary>
        /// The cached handler for the positive button.
        /// </summary>
        public static EventHandler<DialogClickEventArgs>
            PositiveClickHandler;

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static readonly
            ClickHandler
                Instance = new ClickHandler();

        /// <summary>
        /// Does nothing; the dialog closes itself.
        /// </summary>
        internal
            void OnPositiveClick
                (
                    object sender,
                    DialogClickEventArgs a)
        {
        }
    }
    #endregion class interfaces
}
