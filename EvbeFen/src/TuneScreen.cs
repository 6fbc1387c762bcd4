/*
 * Shows up to four selectable level rows for the session held by SettingsManager, treating it as
 * an ItemEditor. Init subscribes to the editor's three events and DeInit removes them, so the two
 * calls need to be paired. ViewDidLoad fills the labels and applies the editor's current
 * Dimensions. Height sets how many rows show and Width sets which button is selected, both on load
 * and whenever ItemChanged fires. Button clicks forward a level to the editor only while it
 * reports IsActive, and StateChanged toggles the status text between empty and a limp-mode notice.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class TuneScreen : HudViewControllerBase {

	#region Views

	[Bind(Resource.Id.content_view)]
	private View mContainer { get; set; }

	[Bind(Resource.Id.level_1_row)]
	private View mLevel1 { get; set; }

	[Bind(Resource.Id.level_2_row)]
	private View mLevel2 { get; set; }

	[Bind(Resource.Id.level_3_row)]
	private View mLevel3 { get; set; }

	[Bind(Resource.Id.level_4_row)]
	private View mLevel4 { get; set; }

	[Bind(Resource.Id.level_1_label)]
	private TextView mLabel1 { get; set; }

	[Bind(Resource.Id.level_2_label)]
	private TextView mLabel2 { get; set; }

	[Bind(Resource.Id.level_3_label)]
	private TextView mLabel3 { get; set; }

	[Bind(Resource.Id.level_4_label)]
	private TextView mLabel4 { get; set; }

	[Bind(Resource.Id.level_1_button)]
	private Button mButton1 { get; set; }

	[Bind(Resource.Id.level_2_button)]
	private Button mButton2 { get; set; }

	[Bind(Resource.Id.level_3_button)]
	private Button mButton3 { get; set; }

	[Bind(Resource.Id.level_4_button)]
	private Button mButton4 { get; set; }

	[Bind(Resource.Id.empty_label)]
	private TextView mMessage { get; set; }

	[Bind(Resource.Id.level_labels)]
	private LinearLayout mLabels { get; set; }

	[Bind(Resource.Id.multi_value_hint)]
	private LinearLayout mLabels2 { get; set; }

	#endregion Views

	#region Properties

	protected override int LayoutId => Resource.Layout.tune_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	#endregion Properties

	#region Fields

	/// <summary>
	/// Null when there is no current session. The event wiring and the load path check for this,
	/// and with no editor all rows are hidden.
	/// </summary>
	private ItemEditor mBoostControlModel { get; set; }

	#endregion Fields

	#region Methods

	public override void Init() {
		base.Init();

		// This is a direct cast, so a session of some other type throws here rather than yielding
		// null.
		mBoostControlModel = (ItemEditor)SettingsManager.Instance.CurrentSession;

		Title = "Boost Control";

		// Keeps the display awake while the screen is shown; DeInit turns this off again.
		SetKeepScreenOn(true);


		 if (mBoostControlModel != null) {
			mBoostControlModel.ItemChanged += OnSaveComplete;
			mBoostControlModel.StateChanged += OnValuesChanged;
			mBoostControlModel.MessageReceived += OnMessageChanged;
		}

	}

	public override void DeInit() {
		if (mBoostControlModel != null) {
			mBoostControlModel.ItemChanged -= OnSaveComplete;
			mBoostControlModel.StateChanged -= OnValuesChanged;
			mBoostControlModel.MessageReceived -= OnMessageChanged;
		}

		SetKeepScreenOn(false);


		base.DeInit();
	}


	public override void ViewDidLoad() {
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(mContainer, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);

		// Each label is replaced only when its slot exists and is not empty, so a shorter or
		// partly blank array leaves the layout's default text on the remaining rows.
		string[] data = SettingsManager.Instance.ResultState.Labels;

		if (data.Length >= 1 && data[0] != "") {
			mLabel1.Text = data[0];
		}

		if (data.Length >= 2 && data[1] != "") {
			mLabel2.Text = data[1];
		}

		if (data.Length >= 3 && data[2] != "") {
			mLabel3.Text = data[2];
		}

		if (data.Length >= 4 && data[3] != "") {
			mLabel4.Text = data[3];
		}


		if (mBoostControlModel != null) {
			ShowProgress();
			Dimensions values = mBoostControlModel.GetDimensions();
			SetValues(values);
		} else {
			mLevel1.Visibility = ViewStates.Gone;
			mLevel2.Visibility = ViewStates.Gone;
			mLevel3.Visibility = ViewStates.Gone;
			mLevel4.Visibility = ViewStates.Gone;

			// With no editor, the status line shows the limp-mode notice.
			HideProgress();
		}
		mButton1.Click += OnButton1Click;
		mButton2.Click += OnButton2Click;
		mButton3.Click += OnButton3Click;
		mButton4.Click += OnButton4Click;
	}

	private void OnSaveComplete(object sender, Dimensions e) {
		SetValues(e);
	}

	private void OnValuesChanged(object sender, bool enabled) {
		if (enabled) {
			ShowProgress();
		}
		else {
			HideProgress();
		}
	}

	private void OnMessageChanged(object sender, string message) {
		ShowError(message);
	}

	/// <summary>
	/// Example: Height 3 shows rows 1 to 3, hides row 4, right-aligns the labels and shows the
	/// hint. Height 0 or less hides every row. mLabels and mLabels2 are checked for null because a
	/// layout may not contain them.
	/// </summary>
	private void SetValues(Dimensions values) {
		mLevel1.Visibility = values.Height >= 1 ? ViewStates.Visible : ViewStates.Gone;
		mLevel2.Visibility = values.Height >= 2 ? ViewStates.Visible : ViewStates.Gone;
		mLevel3.Visibility = values.Height >= 3 ? ViewStates.Visible : ViewStates.Gone;
		mLevel4.Visibility = values.Height >= 4 ? ViewStates.Visible : ViewStates.Gone;

		SetSelectedButton(values.Width);

		int levels = values.Height;

		if (mLabels != null) {
			mLabels.SetGravity(levels > 2 ? GravityFlags.Right : GravityFlags.Center);
		}

		if (mLabels2 != null) {
			mLabels2.Visibility = levels > 2 ? ViewStates.Visible : ViewStates.Gone;
		}
	}

	/// <summary>
	/// Any level outside 1 to 4 leaves no button selected.
	/// </summary>
	private void SetSelectedButton(int level) {
		mButton1.Selected = level == 1;
		mButton2.Selected = level == 2;
		mButton3.Selected = level == 3;
		mButton4.Selected = level == 4;
	}

	/// <summary>
	/// Clears the status line. StateChanged calls this when the state is enabled and HideProgress
	/// when it is not.
	/// </summary>
	private void ShowProgress() {
		mMessage.Text = "";
	}

	private void HideProgress() {
		mMessage.Text = "TCU Limp Mode";
	}

	/// <summary>
	/// Clicks are ignored while the editor is inactive, so the selection stays unchanged. Otherwise
	/// the editor is told first, and the buttons are updated here without waiting for ItemChanged.
	/// </summary>
	private void OnLevelChanged(int level) {
		if (!mBoostControlModel.IsActive) {
			return;
		}

		mBoostControlModel.SelectItem(level);

		SetSelectedButton(level);
	} 

	#endregion Methods

	#region Events
	private void OnButton1Click(object sender, EventArgs e) {
		OnLevelChanged(1);
	} 

	private void OnButton2Click(object sender, EventArgs e) {
		OnLevelChanged(2);
	} 

	private void OnButton3Click(object sender, EventArgs e) {
		OnLevelChanged(3);
	} 

	private void OnButton4Click(object sender, EventArgs e) {
		OnLevelChanged(4);
	} 

	#endregion Events
}
