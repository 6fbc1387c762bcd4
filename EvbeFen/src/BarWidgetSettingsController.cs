/*
 * Edits the settings of a dashboard bar instrument. A list of name/value rows shows the model's
 * parameter, title, unit, range, peak switch and thresholds, and a bar preview above the list
 * draws the model. On load the controller looks up the model's parameter in the ECU log selections
 * and converts it to the configured units. Tapping a row opens a dialog or pushes another page.
 * The change handlers write into Model and call Refresh, so the preview and the list text pick up
 * the new values.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;

using DrareTo;

class BarWidgetSettingsController : SettingsPageBase
{
	/// <summary>
	/// Rows behind the list adapter. OnItemClick indexes this array by click position, so it must
	/// always be replaced together with the adapter, as RebuildList does.
	/// </summary>
	private QuickListItem[] items;
	private DashboardBarWidgetView barView;
	/// <summary>
	/// Log selections read once on load and reused when the picker changes the parameter.
	/// </summary>
	private ParamBlock[] logGroups;
	/// <summary>
	/// Parameter found in logGroups for Model.ParamRef. It can be null, which OnItemClick checks
	/// before preselecting it in the picker.
	/// </summary>
	private LogParam param;
	/// <summary>
	/// param converted to the units setting; the preview's title, unit, range and value text are
	/// derived from it.
	/// </summary>
	private LogParam displayParam;
	private DashboardBarInstrument model;

	/// <summary>
	/// Must be set before the view loads, because ViewDidLoad dereferences it.
	/// </summary>
	public DashboardBarInstrument Model
	{
		get { return model; }
		set { model = value; }
	}
		
	#region UI Overrides

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		this.barView = new DashboardBarWidgetView(this.Activity) { LayoutParameters = new ViewGroup.LayoutParams(-1, -1) };
		// Vertical bar instruments get a vertical preview; every other model type is drawn
		// horizontal.
		this.barView.BarOrientation = this.Model is VerticalBarInstrument
		    ? DashboardBarWidgetView.Orientation.Vertical
		    : DashboardBarWidgetView.Orientation.Horizontal;
		this.ButtonContainer.AddView(this.barView);

		// param and displayParam are resolved before UpdatePreview, which reads displayParam;
		// barView, created above, must also exist by then.
		this.logGroups = SettingsManager.Instance.GetEcuLogSelections();
		this.param = LogParamHelpers.FindParamInGroups(this.logGroups, this.Model.ParamRef);
		this.displayParam = LogParamHelpers.ConvertParam(this.param, SettingsManager.Instance.Settings.Units);
		this.RebuildList();
		this.UpdatePreview();
		// Subscribed after the first RebuildList, so items is already populated when a click
		// arrives.
		this.ItemList.ItemClick += this.OnItemClick;
	}
	
	#endregion
	
	#region Private Methods

	private void RebuildList()
	{
		// Each value is formatted once here and the rows keep these strings, so a later model
		// change shows only after RebuildList runs again. Null values fall back to placeholder
		// strings from the table.
		var paramName = this.Model.ParamRef?.Name ?? StringTable.GetString(123178);
		var title = this.Model.Title ?? StringTable.GetString(123171);
		var unit = this.Model.Unit ?? StringTable.GetString(123171);
		var min = this.Model.Min == null ? StringTable.GetString(123171) : this.Model.Min.ToString();
		var max = this.Model.Max == null ? StringTable.GetString(123171) : this.Model.Max.ToString();
		var high = this.Model.ThresholdHigh.Value == null ? StringTable.GetString(123178) : this.Model.ThresholdHigh.Value.ToString();
		var low = this.Model.ThresholdLow.Value == null ? StringTable.GetString(123178) : this.Model.ThresholdLow.Value.ToString();

		// The third argument of each name/value row is the tag that OnItemClick matches. The min
		// and max rows use tags that differ from their labels, so match on the tag, not the label.
		this.items = new QuickListItem[] {
			new QuickListSpacer(),
			new QuickListNameValue(StringTable.GetString(123254), paramName, StringTable.GetString(123254)),
			new QuickListHeader(StringTable.GetString(123284)),
			new QuickListNameValue(StringTable.GetString(123331), title, StringTable.GetString(123331)),
			new QuickListNameValue(StringTable.GetString(123389), unit, StringTable.GetString(123389)),
			new QuickListNameValue(StringTable.GetString(122943), min, StringTable.GetString(123005)),
			new QuickListNameValue(StringTable.GetString(123064), max, StringTable.GetString(123100)),
			new QuickListSwitch(StringTable.GetString(123096), this.Model.ShowPeak, this.OnShowPeakChanged, null),
			new QuickListText(StringTable.GetString(123086), StringTable.GetString(123078)),
			new QuickListHeader(StringTable.GetString(123135)),
			new QuickListNameValue(StringTable.GetString(124767), high, StringTable.GetString(124821)),
			new QuickListNameValue(StringTable.GetString(124904), low, StringTable.GetString(124900)),
		};

		this.ItemList.Adapter = new QuickListAdapter(this.Activity, this.items);
	}

	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The cast expects string tags. A row whose tag matches no branch below is ignored.
		var tag = (string)this.items[e.Position].Tag;

		if (string.Equals(tag, StringTable.GetString(123331)))
		{
			this.ShowTextInputDialog(StringTable.GetString(124320), this.Model.Title, this.OnTitleChanged);
		}
		else if (string.Equals(tag, StringTable.GetString(123389)))
		{
			this.ShowTextInputDialog(StringTable.GetString(124373), this.Model.Unit, this.OnUnitChanged);
		}
		else if (string.Equals(tag, StringTable.GetString(123005)))
		{
			// OnMinChanged takes a float?, so a null result clears the minimum.
			this.ShowNumberInputDialog(StringTable.GetString(124363), this.Model.Min, this.OnMinChanged);
		}
		else if (string.Equals(tag, StringTable.GetString(123100)))
		{
			this.ShowNumberInputDialog(StringTable.GetString(125419), this.Model.Max, this.OnMaxChanged);
		}
		else if (string.Equals(tag, StringTable.GetString(124821)))
		{
			// Passes the model's Threshold object itself; no change handler is attached here.
			this.ShowThresholdSettings(StringTable.GetString(124939), this.Model.ThresholdHigh);
		}
		else if (string.Equals(tag, StringTable.GetString(124900)))
		{
			this.ShowThresholdSettings(StringTable.GetString(125050), this.Model.ThresholdLow);
		}
		else if (string.Equals(tag, StringTable.GetString(123254)))
		{
			var picker = new ParamPickerFragment
			{
				Filter = ParamPickerFragment.ParamFilter.Analog
			};
			
			if (this.param != null)
			{
				picker.SelectedParam = new ParamReference(this.param);
			}
			
			// Reads picker.SelectedParam rather than the event argument. It then looks up param
			// and displayParam again, the same way ViewDidLoad does, before refreshing.
			picker.ParamSelected += (pickerSender, selected) =>
			{
				this.Model.ParamRef = picker.SelectedParam;
				this.param = LogParamHelpers.FindParamInGroups(this.logGroups, this.Model.ParamRef);
				this.displayParam = LogParamHelpers.ConvertParam(this.param, SettingsManager.Instance.Settings.Units);
				this.Refresh();
			};

			this.NavigationController.PushViewController(picker, true);
		}
		else if (string.Equals(tag, StringTable.GetString(124254)))
		{
			var colorSettings = new BarColorSettingsController
			{
				DefaultTheme = this.Scheme,
				CustomTheme = this.Model.Colors
			};

			this.NavigationController.PushViewController(colorSettings, true);
		}
	}

	/// <summary>
	/// Updates the preview first, then the list. The list must be rebuilt because its row strings
	/// were captured when it was built.
	/// </summary>
	private void Refresh()
	{
		this.UpdatePreview();
		this.RebuildList();
	}

	private void UpdatePreview()
	{
		DashboardColors2.ApplyBarWidgetColors(this.barView, this.Model.Colors, this.Scheme, this.CurrentTheme);
		
		this.barView.NameLabel.Text = LogParamHelpers.GetDisplayTitle(this.Model, this.displayParam);
		this.barView.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(this.Model, this.displayParam);
		
		var range = LogParamHelpers.GetDefaultRange(this.displayParam);
		
		// Bounds come from the model together with the default range of displayParam.
		this.barView.Min = LogParamHelpers.GetBarMin(this.Model, range);
		this.barView.Max = LogParamHelpers.GetBarMax(this.Model, range);
		// The preview bar sits at the range's nominal value, not at live data. With no
		// displayParam, the label shows range.Label instead of a formatted number.
		this.barView.Value = range.Nominal;
		this.barView.ValueLabel.Text = this.displayParam?.GetDisplayString(range.Nominal) ?? range.Label;
	}

	private void ShowThresholdSettings(string title, Threshold threshold)
	{
		// The threshold page is tinted with the preview's alarm and warming-up colours.
		var settings = new SettingsFragment
		{
			Setting = threshold,
			AccentColor = this.barView.AlarmColor,
			SecondaryColor2 = this.barView.WarmingUpColor
		};

		this.NavigationController.PushViewController(settings, true);
	}

	#endregion
	
	#region Event Handlers

	/// <summary>
	/// Only updates the model. It does not call Refresh, so neither the list nor the preview is
	/// rebuilt.
	/// </summary>
	private void OnShowPeakChanged(object sender, bool value)
	{
		this.Model.ShowPeak = value;
	}
	private void OnTitleChanged(string value)
	{
		this.Model.Title = value;
		this.Refresh();
	}
	private void OnUnitChanged(string value)
	{
		this.Model.Unit = value;
		this.Refresh();
	}
	private void OnMinChanged(float? value)
	{
		this.Model.Min = value;
		this.Refresh();
	}
	/// <summary>
	/// Same pattern as OnMinChanged: a null value clears the maximum, then Refresh redraws the
	/// preview bounds and the list.
	/// </summary>
	private void OnMaxChanged(float? value)
	{
		this.Model.Max = value;
		this.Refresh();
	}

	#endregion
}
