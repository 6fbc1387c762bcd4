using System;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

/// <summary>
/// Shows the four range values of the current session and lets the user adjust or reset them.
/// </summary>
internal class RangeValueSettingsController
    : HudViewControllerBase {
    private RangeValues VariablesLoop;
    private bool isLoaded;

    /// <summary>
    /// Gets the LayoutId.
    /// </summary>
    protected override int LayoutId => Resource.Layout.range_value_settings;

    /// <summary>
    /// Gets the ToolbarId.
    /// </summary>
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    private View ContainerView { get; set; }

    [Bind(Resource.Id.start_value_label)]
    private TextView StartValueLabel { get; set; }

    [Bind(Resource.Id.end_value_label)]
    private TextView EndValueLabel { get; set; }

    [Bind(Resource.Id.low_value_label)]
    private TextView LowValueLabel { get; set; }

    [Bind(Resource.Id.high_value_label)]
    private TextView HighValueLabel { get; set; }

    [Bind(Resource.Id.button_read)]
    private Button ResetButton { get; set; }

    [Bind(Resource.Id.start_increase_button)]
    private Button StartIncreaseButton { get; set; }

    [Bind(Resource.Id.start_decrease_button)]
    private Button StartDecreaseButton { get; set; }

    [Bind(Resource.Id.end_increase_button)]
    private Button EndIncreaseButton { get; set; }

    [Bind(Resource.Id.end_decrease_button)]
    private Button EndDecreaseButton { get; set; }

    [Bind(Resource.Id.low_increase_button)]
    private Button LowIncreaseButton { get; set; }

    [Bind(Resource.Id.low_decrease_button)]
    private Button LowDecreaseButton { get; set; }

    [Bind(Resource.Id.high_increase_button)]
    private Button HighIncreaseButton { get; set; }

    [Bind(Resource.Id.high_decrease_button)]
    private Button HighDecreaseButton { get; set; }

    private TcmAdaptationService Session { get; set; }

    /// <inheritdoc/>
    public override void Init() {
        base.Init();
        this.Title = StringTable.GetString(107618);
        this.Session = (TcmAdaptationService)SettingsManager.Instance.CurrentSession;
    }

    /// <inheritdoc/>
    public override void ViewDidLoad() {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(this.ContainerView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
        // Labels are refilled from the cached values only when a load has already finished, so a
        // recreated view shows them without reading the controller again.
        if (this.isLoaded) {
            this.SetValueLabel(this.StartValueLabel, this.VariablesLoop.Start);
            this.SetValueLabel(this.EndValueLabel, this.VariablesLoop.End);
            this.SetValueLabel(this.LowValueLabel, this.VariablesLoop.Low);
            this.SetValueLabel(this.HighValueLabel, this.VariablesLoop.High);
        }

        this.ResetButton.Click += this.OnResetClick;
        this.StartIncreaseButton.Click += this.OnStartIncreaseClick;
        this.StartDecreaseButton.Click += this.OnStartDecreaseClick;
        this.EndIncreaseButton.Click += this.OnEndIncreaseClick;
        this.EndDecreaseButton.Click += this.OnEndDecreaseClick;
        this.LowIncreaseButton.Click += this.OnLowIncreaseClick;
        this.LowDecreaseButton.Click += this.OnLowDecreaseClick;
        this.HighIncreaseButton.Click += this.OnHighIncreaseClick;
        this.HighDecreaseButton.Click += this.OnHighDecreaseClick;
    }

    /// <inheritdoc/>
    public override void ViewWillAppear(bool animated) {
        base.ViewWillAppear(animated);
        // Reads the controller only on the first appearance, not when the screen comes back from a
        // screen pushed on top of it.
        if (this.IsMovingToParentViewController) {
            // The task is not awaited; LoadSettingsAsync catches its own failures and shows them
            // through ShowError.
            TaskExtensions.Forget(this.LoadSettingsAsync());
        }
    }

    /// <summary>
    /// Load the data and fill up the UI.
    /// </summary>
    /// <returns>A <see cref="Task"/>.</returns>
    private async Task LoadSettingsAsync() {
        try {
            this.ShowLoading();
            // The labels, the cache and isLoaded change only after this read succeeds; if it
            // throws, isLoaded stays false and ViewDidLoad will not refill the labels from the
            // cache.
            RangeValues values = await this.Session.ReadVersionAsync();
            this.SetValueLabel(this.StartValueLabel, values.Start);
            this.SetValueLabel(this.EndValueLabel, values.End);
            this.SetValueLabel(this.LowValueLabel, values.Low);
            this.SetValueLabel(this.HighValueLabel, values.High);
            // The cache is stored after the labels are filled, and isLoaded is set last, so
            // ViewDidLoad never sees isLoaded true without a cached value.
            this.VariablesLoop = values;
            this.isLoaded = true;
            this.HideHud();
        }
        catch (Exception ex) {
            this.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Set the label with the given value.
    /// </summary>
    /// <param name="label">Label to update.</param>
    /// <param name="value">Value to set.</param>
    private void SetValueLabel(TextView label
        , int value) {
        // The format string comes from the string table, so changing that entry changes how every
        // value label is formatted.
        string format = StringTable.GetString(109343);
        label.Text = value.ToString(format);
    }

    /// <summary>
    /// Changes one value by the given delta and writes it to the session.
    /// </summary>
    /// <param name="kind">The value to change.</param>
    /// <param name="delta">The amount to add.</param>
    /// <returns>A Task.</returns>
    private async Task AdjustValueAsync(ProtocolCode kind
        , int delta) {
        try {
            this.ShowLoading();
            int value;
            // Each ProtocolCode maps to one cached value and one label: Kwp to Start, Uds to End,
            // Can to Low and Kline to High. A code not listed here changes nothing and only hides
            // the loading indicator.
            switch (kind) {
            case ProtocolCode.Kwp:
                value = this.VariablesLoop.Start + delta;
                // An out-of-range result writes nothing and leaves the cache and label unchanged.
                // For example, with Start at 7 and delta 1, the value 8 is refused and the label
                // keeps showing 7.
                if (!this.IsInRange(value)) {
                    break;
                }
                // The cache is updated before the write is awaited, and the label only after the
                // write returns.
                this.VariablesLoop.Start = value;
                await this.Session.WriteSegmentAsync(kind, value);
                this.SetValueLabel(this.StartValueLabel, value);
                break;
            case ProtocolCode.Uds:
                value = this.VariablesLoop.End + delta;
                if (!this.IsInRange(value)) {
                    break;
                }
                this.VariablesLoop.End = value;
                await this.Session.WriteSegmentAsync(kind, value);
                this.SetValueLabel(this.EndValueLabel, value);
                break;
            case ProtocolCode.Can:
                value = this.VariablesLoop.Low + delta;
                if (!this.IsInRange(value)) {
                    break;
                }
                this.VariablesLoop.Low = value;
                await this.Session.WriteSegmentAsync(kind, value);
                this.SetValueLabel(this.LowValueLabel, value);
                break;
            case ProtocolCode.Kline:
                value = this.VariablesLoop.High + delta;
                if (!this.IsInRange(value)) {
                    break;
                }
                this.VariablesLoop.High = value;
                await this.Session.WriteSegmentAsync(kind, value);
                this.SetValueLabel(this.HighValueLabel, value);
                break;
            }

            // Reached also when the value was refused, so the loading indicator is always hidden
            // when no exception is thrown.
            this.HideHud();
        }
        catch (Exception ex) {
            this.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Sets all four values to zero and writes them to the session.
    /// </summary>
    /// <returns>A Task.</returns>
    private async Task ResetValuesAsync() {
        try {
            // The four values are written one after another in a fixed order. If one write throws,
            // the writes after it are skipped, while the values already written stay at zero.
            this.ShowLoading();
            this.VariablesLoop.Start = 0;
            await this.Session.WriteSegmentAsync(ProtocolCode.Kwp, 0);
            this.SetValueLabel(this.StartValueLabel, 0);
            this.VariablesLoop.End = 0;
            await this.Session.WriteSegmentAsync(ProtocolCode.Uds, 0);
            this.SetValueLabel(this.EndValueLabel, 0);
            this.VariablesLoop.Low = 0;
            await this.Session.WriteSegmentAsync(ProtocolCode.Can, 0);
            this.SetValueLabel(this.LowValueLabel, 0);
            this.VariablesLoop.High = 0;
            await this.Session.WriteSegmentAsync(ProtocolCode.Kline, 0);
            this.SetValueLabel(this.HighValueLabel, 0);
            this.HideHud();
        }
        catch (Exception ex) {
            this.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Checks that a value lies between -7 and 7.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True when the value is allowed.</returns>
    private bool IsInRange(int value) =>
        value >= -7 && value <= 7;

    /// <summary>
    /// Each button handler starts the change without awaiting it; AdjustValueAsync catches its own
    /// failures and shows them through ShowError.
    /// </summary>
    private void OnStartIncreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Kwp, 1));
    }

    private void OnStartDecreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Kwp, -1));
    }

    private void OnEndIncreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Uds, 1));
    }

    private void OnEndDecreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Uds, -1));
    }

    private void OnLowIncreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Can, 1));
    }

    private void OnLowDecreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Can, -1));
    }

    private void OnHighIncreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Kline, 1));
    }

    private void OnHighDecreaseClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.AdjustValueAsync(ProtocolCode.Kline, -1));
    }

    private void OnResetClick(object sender, EventArgs e) {
        TaskExtensions.Forget(this.ResetValuesAsync());
    }
}
