/*
 * Connects to a vehicle session, loads the vehicle and then shows a list of features, each of
 * which opens its own activity. Control runs from Start through RunAsync into ConnectAsync.
 * ConnectAsync shows progress text and either ends on the feature list, ends on a details panel
 * describing the outcome, or hands off to a passcode, upgrade or register screen. ShowMessage,
 * ShowDetails and ShowFeatureList each make one of three panels visible and store what they drew,
 * and screenMode records which panel is current so OnCreateWithState can redraw it. Results from
 * launched activities come back through OnActivityResult by request code and either restart the
 * sequence or clear the featureOpen guard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;

[Activity]
class MainActivity : PresenterActivity
{
	/// <summary>
	/// Static, so one flag is shared by every instance. MainScreen sets it true in OnFirstCreate
	/// and false in OnFinalDestroy.
	/// </summary>
	static Boolean isForeground;

	/// <summary>
	/// Other classes can read this flag, but only code inside MainActivity, including the nested
	/// MainScreen, can set it.
	/// </summary>
	public static Boolean IsForeground
	{
		get => isForeground;
		private set => isForeground = value;
	}

	/// <summary>
	/// Hands the nested MainScreen type to the PresenterActivity base.
	/// </summary>
	protected override Type PresenterType => typeof(MainScreen);

	/// <summary>
	/// Its fields record the last content shown, so OnCreateWithState can redraw the same panel
	/// when the view is built again.
	/// </summary>
	class MainScreen : ActivityHostBase<MainActivity>
	{
		/// <summary>
		/// Each value names the panel OnCreateWithState should redraw. Empty is the field's
		/// default, so it means nothing has run yet.
		/// </summary>
		enum ScreenMode
		{
			Empty = 0,
			Text = 1,
			Details = 2,
			List = 3
		}

		/// <summary>
		/// Each request code picks a branch in OnActivityResult, so the values must stay distinct.
		/// </summary>
		const Int32 RCI_PASSCODE_ENGINE = 0,
			RCI_PASSCODE_TRANSMISSION = 1,
			RCI_FEATURE = 2,
			RCI_MANUAL_SELECTION = 3,
			RCI_VEHICLE_LIST = 4;

		const Int32 MainLayoutId = Resource.Layout.mainactivity;
		const Int32 ToolbarId = Resource.Id.ActionBarToolbar;
		const Int32 FeatureListId = Resource.Id.ListItems;
		const Int32 ManualButtonId = Resource.Id.ButtonManual;
		const Int32 RetryButtonId = Resource.Id.ButtonRetry;
		const Int32 CancelButtonId = Resource.Id.ButtonCancel;
		const Int32 MessagePanelId = Resource.Id.LayoutMessage;
		const Int32 MessageTextId = Resource.Id.LabelMessage;
		const Int32 DetailsPanelId = Resource.Id.LayoutDetails;
		const Int32 DetailsTextId = Resource.Id.LabelDetailsText;
		const Int32 DetailsTitleId = Resource.Id.LabelDetailsTitle;

		/// <summary>
		/// For untagged items, maps StringPair.First to the image value given to
		/// QuickListImageText. A key with no entry here gets a text-only row.
		/// </summary>
		static readonly IReadOnlyDictionary<String, Int32> featureIcons = new Dictionary<String, Int32>
		{
			[ResourceText.GetString(851101)] = 2131099736,
			[ResourceText.GetString(851081)] = 2131099732,
			[ResourceText.GetString(851073)] = 2131099739,
			[ResourceText.GetString(851067)] = 2131099737,
			[ResourceText.GetString(851049)] = 2131099745,
			[ResourceText.GetString(851033)] = 2131099729,
			[ResourceText.GetString(851028)] = 2131099746,
			[ResourceText.GetString(851022)] = 2131099730,
			[ResourceText.GetString(851005)] = 2131099733,
			[ResourceText.GetString(850992)] = 2131099740,
			[ResourceText.GetString(850991)] = 2131099738,
			[ResourceText.GetString(850974)] = 2131099741,
			[ResourceText.GetString(850946)] = 2131099731,
			[ResourceText.GetString(851452)] = 2131099734,
			[ResourceText.GetString(851446)] = 2131099735,
			[ResourceText.GetString(851419)] = 2131099743,
			[ResourceText.GetString(851414)] = 2131099744,
			[ResourceText.GetString(851396)] = 2131099735,
			[ResourceText.GetString(851382)] = 2131099745,
			[ResourceText.GetString(851345)] = 2131099734,
			[ResourceText.GetString(851328)] = 2131099734,
			[ResourceText.GetString(851327)] = 2131099742
		};

		/// <summary>
		/// Used for tagged items whose Label is empty or not found in labelIcons.
		/// </summary>
		static readonly Int32 defaultIcon = 2131099734;

		/// <summary>
		/// Looked up by TaggedStringPair.Label and used only for tagged items.
		/// </summary>
		static readonly IReadOnlyDictionary<String, Int32> labelIcons = new Dictionary<String, Int32>
		{
			[ResourceText.GetString(851304)] = 2131099747,
			[ResourceText.GetString(851299)] = 2131099748,
			[ResourceText.GetString(851295)] = 2131099749,
			[ResourceText.GetString(851275)] = 2131099750,
			[ResourceText.GetString(851266)] = 2131099751,
			[ResourceText.GetString(851252)] = 2131099752,
			[ResourceText.GetString(851244)] = 2131099753,
			[ResourceText.GetString(851238)] = 2131099754,
			[ResourceText.GetString(851219)] = 2131099755,
			[ResourceText.GetString(851214)] = 2131099756,
			[ResourceText.GetString(844537)] = 2131099757,
			[ResourceText.GetString(844535)] = 2131099758,
			[ResourceText.GetString(844505)] = 2131099759,
			[ResourceText.GetString(844502)] = 2131099760,
			[ResourceText.GetString(844485)] = 2131099761,
			[ResourceText.GetString(844469)] = 2131099762,
			[ResourceText.GetString(844441)] = 2131099763
		};

		/// <summary>
		/// Starts as Empty, so the first OnCreateWithState calls Start.
		/// </summary>
		ScreenMode screenMode;
		String messageText;
		Boolean messageCanCancel;
		String detailsTitle;
		String detailsText;
		Boolean detailsShowManual;
		/// <summary>
		/// Set by OpenFeature and cleared only by the RCI_FEATURE result. While it is set, further
		/// feature clicks are ignored.
		/// </summary>
		Boolean featureOpen;
		/// <summary>
		/// Stays null until the manual selection or vehicle list screen returns Ok. Once it is set,
		/// every later run calls SwitchVehicleAsync instead of InitializeAsync.
		/// </summary>
		String selectedVehicle;
		/// <summary>
		/// A new source is created before each long call, and the Cancel button cancels whichever
		/// one is current.
		/// </summary>
		CancellationTokenSource cancellation;
		/// <summary>
		/// The same array builds the adapter, in the same order, so e.Position in
		/// OnFeatureItemClick indexes the matching item.
		/// </summary>
		StringPair[] items;
		String sessionKey;

		String SessionKey
		{
			get => sessionKey;
			set
			{
				sessionKey = value;
			}
		}

		protected override void OnFirstCreate()
		{
			base.OnFirstCreate();
			// The session key comes from the launching intent, where EcuConnectActivity puts the chosen
			// device. It is reused for OpenAsync and is sent to both passcode screens.
			SessionKey = Activity.Intent.GetStringExtra(ResourceText.GetString(849193));
			MainActivity.IsForeground = true;
		}

		/// <summary>
		/// Handlers are attached to the freshly inflated views on every call. The switch then
		/// either starts the first run or redraws the stored panel.
		/// </summary>
		protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);
			Activity.SetContentView(MainLayoutId);
			Activity.SetActionBar(Activity.FindViewById<Toolbar>(ToolbarId));
			Activity.FindViewById<ListView>(FeatureListId).ItemClick += OnFeatureItemClick;
			Activity.FindViewById<Button>(RetryButtonId).Click += OnRetryClick;
			Activity.FindViewById<Button>(ManualButtonId).Click += OnManualSelectClick;
			Activity.FindViewById<Button>(CancelButtonId).Click += OnCancelClick;
			switch (screenMode)
			{
				case ScreenMode.Empty:
					Start();
					break;
				case ScreenMode.Text:
					ShowMessage(messageText, messageCanCancel);
					break;
				case ScreenMode.Details:
					ShowDetails(detailsTitle, detailsText, detailsShowManual);
					break;
				case ScreenMode.List:
					ShowFeatureList();
					break;
			}
		}

		/// <summary>
		/// The flag is cleared before the base teardown runs.
		/// </summary>
		protected override void OnFinalDestroy()
		{
			MainActivity.IsForeground = false;
			base.OnFinalDestroy();
		}

		protected override void OnActivityResult(Int32 requestCode, Result resultCode, Intent data)
		{
			switch (requestCode)
			{
				// On Ok the whole sequence reruns from Start. Any other result leaves the passcode
				// notice on screen.
				case RCI_PASSCODE_ENGINE:
				case RCI_PASSCODE_TRANSMISSION:
					if (resultCode == Result.Ok)
						Start();
					break;
				// Runs whatever result the feature returns. It logs, unloads the loaded resource
				// if there is a device, and clears featureOpen so another feature can open.
				case RCI_FEATURE:
					Trace.TraceInformation(ResourceText.GetString(850668));
					if (LoggingPreferencesManager.Instance.HasDevice)
						LoggingPreferencesManager.Instance.Unload();
					featureOpen = false;
					break;
				case RCI_MANUAL_SELECTION:
				case RCI_VEHICLE_LIST:
					if (resultCode == Result.Ok)
					{
						// data is read only when the result is Ok.
						selectedVehicle = data.GetStringExtra(ResourceText.GetString(850645));
						Start();
					}
					break;
			}
		}

		void Start()
		{
			// The message panel is cleared and the mode set to Text before the run begins, so a
			// view rebuild during the run shows the message panel. The task itself is not awaited.
			ShowMessage("", false);
			screenMode = ScreenMode.Text;
			TaskExtensions.Forget(RunAsync());
		}

		/// <summary>
		/// The Cancel button uses Invisible rather than Gone, so it keeps its place in the layout.
		/// The stored text and flag let OnCreateWithState redraw this state.
		/// </summary>
		void ShowMessage(String message, Boolean canCancel)
		{
			Activity.FindViewById(MessagePanelId).Visibility = ViewStates.Visible;
			Activity.FindViewById(DetailsPanelId).Visibility = ViewStates.Gone;
			Activity.FindViewById(FeatureListId).Visibility = ViewStates.Gone;
			Activity.Title = ResourceText.GetString(850639);
			Activity.FindViewById<TextView>(MessageTextId).Text = message;
			Activity.FindViewById<Button>(CancelButtonId).Visibility = canCancel ? ViewStates.Visible : ViewStates.Invisible;
			messageText = message;
			messageCanCancel = canCancel;
		}

		/// <summary>
		/// Draws the panel and stores its content. It does not change screenMode; ShowDetailsState
		/// does that.
		/// </summary>
		void ShowDetails(String title, String text, Boolean showManual = false)
		{
			Activity.FindViewById(MessagePanelId).Visibility = ViewStates.Gone;
			Activity.FindViewById(DetailsPanelId).Visibility = ViewStates.Visible;
			Activity.FindViewById(FeatureListId).Visibility = ViewStates.Gone;
			Activity.Title = ResourceText.GetString(850621);
			Activity.FindViewById<TextView>(DetailsTitleId).Text = title;
			Activity.FindViewById<TextView>(DetailsTextId).Text = text;
			Activity.FindViewById<Button>(ManualButtonId).Visibility = showManual ? ViewStates.Visible : ViewStates.Invisible;
			detailsTitle = title;
			detailsText = text;
			detailsShowManual = showManual;
		}

		/// <summary>
		/// The list is fetched again from the manager every time, including when redrawing after a
		/// rebuild. LineWatcher.StartLineWatch also runs on each call.
		/// </summary>
		void ShowFeatureList()
		{
			Activity.FindViewById(MessagePanelId).Visibility = ViewStates.Gone;
			Activity.FindViewById(DetailsPanelId).Visibility = ViewStates.Gone;
			Activity.FindViewById(FeatureListId).Visibility = ViewStates.Visible;
			Activity.Title = LoggingPreferencesManager.Instance.Catalog.ProfileName;
			items = LoggingPreferencesManager.Instance.GetFeatureList();
			QuickListItem[] listItems = items.Select(CreateListItem).ToArray();
			Activity.FindViewById<ListView>(FeatureListId).Adapter = new QuickListAdapter(Activity, listItems);
			LineWatcher.StartLineWatch();
		}

		/// <summary>
		/// Tagged pairs look up labelIcons by Label and fall back to defaultIcon. Untagged pairs
		/// look up featureIcons by First and fall back to a text-only row. For example, an untagged
		/// pair whose First is missing from featureIcons becomes a QuickListText showing Second.
		/// </summary>
		static QuickListItem CreateListItem(StringPair pair)
		{
			var tagged = pair as TaggedStringPair;
			if (tagged != null)
			{
				if (String.IsNullOrEmpty(tagged.Label))
					return new QuickListImageText(defaultIcon, pair.Second, null);
				if (labelIcons.TryGetValue(tagged.Label, out Int32 labelIcon))
					return new QuickListImageText(labelIcon, pair.Second, null);
				return new QuickListImageText(defaultIcon, pair.Second, null);
			}
			if (featureIcons.TryGetValue(pair.First, out Int32 icon))
				return new QuickListImageText(icon, pair.Second, null);
			return new QuickListText(pair.Second, null);
		}

		/// <summary>
		/// Does nothing unless the active record contains Param26 or Param27. If both are present,
		/// two names are joined with the separator string.
		/// </summary>
		void ShowParameterWarning()
		{
			ImageDescriptor record = LoggingPreferencesManager.Instance.ActiveRecord;
			Boolean hasParam26 = record.ContainsParameter(ParameterId.Param26);
			Boolean hasParam27 = record.ContainsParameter(ParameterId.Param27);
			// Both flags are already computed, so the non-short-circuit | has no side effect here.
			if (!(hasParam26 | hasParam27))
				return;
			var names = new List<String>();
			if (hasParam26)
				names.Add(ResourceText.GetString(850611));
			if (hasParam27)
				names.Add(ResourceText.GetString(850607));
			String joined = String.Join(ResourceText.GetString(850594), names);
			var text = new StringBuilder();
			text.Append(ResourceText.GetString(850141) + joined + ResourceText.GetString(850077));
			text.Append(ResourceText.GetString(850599));
			text.Append(ResourceText.GetString(850553));
			text.Append(ResourceText.GetString(850695));
			text.Append(ResourceText.GetString(850873));
			var intent = new Intent(Activity, typeof(WarningActivity));
			intent.PutExtra(ResourceText.GetString(850700), text.ToString());
			// StartActivityOnce is given no request code here, so closing the warning produces no
			// result in OnActivityResult.
			Activity.StartActivityOnce(intent);
		}

		/// <summary>
		/// Maps the tapped row's key to an activity. A null key or an unmatched key shows the error
		/// message. Every branch except vehicle info passes the key so OpenFeature loads it as a
		/// resource.
		/// </summary>
		void OnFeatureItemClick(Object sender, AdapterView.ItemClickEventArgs e)
		{
			StringPair item = items[e.Position];
			String key = item.First;
			if (key == null)
			{
				Activity.ShowErrorMessage(ResourceText.GetString(850257));
				return;
			}
			if (key == ResourceText.GetString(850066))
				OpenFeatureActivity(null, typeof(VehicleInfoActivity));
			else if (key == ResourceText.GetString(850062))
				OpenFeatureActivity(key, typeof(DataLogActivity));
			else if (key == ResourceText.GetString(850054))
				OpenFeatureActivity(key, typeof(MapSwitchActivity));
			else if (key == ResourceText.GetString(850032))
			{
				// Extended blocks open a different launch control activity.
				if (LoggingPreferencesManager.Instance.ActiveRecord.Block.IsExtended)
					OpenFeatureActivity(key, typeof(ExtendedLaunchControlActivity));
				else
					OpenFeatureActivity(key, typeof(LaunchControlActivity));
			}
			else if (key == ResourceText.GetString(850030))
				OpenFeatureActivity(key, typeof(TractionControlActivity));
			else if (key == ResourceText.GetString(850014))
				OpenFeatureActivity(key, typeof(BoostControllerActivity));
			else if (key == ResourceText.GetString(849997))
				OpenFeatureActivity(key, typeof(ValetModeActivity));
			else if (key == ResourceText.GetString(849991))
				OpenFeatureActivity(key, typeof(CustomInputsActivity));
			else if (key == ResourceText.GetString(849970))
				OpenFeatureActivity(key, typeof(DtcToolActivity));
			else if (key == ResourceText.GetString(849961))
				OpenFeatureActivity(key, typeof(ObdReadinessActivity));
			else if (key == ResourceText.GetString(849956))
				OpenFeatureActivity(key, typeof(MalfunctionIndicatorsActivity));
			else if (key == ResourceText.GetString(849943))
				OpenFeatureActivity(key, typeof(PerformanceAnalyserActivity));
			else if (key == ResourceText.GetString(850427))
				OpenFeatureActivity(key, typeof(DashboardActivity));
			else if (key == ResourceText.GetString(850421))
			{
				// The item for this key must be a TaggedStringPair, or the cast throws. Its Rank
				// is passed to the file list.
				var tagged = (TaggedStringPair)item;
				var intent = new Intent(Activity, typeof(FileListActivity2));
				intent.PutExtra(ResourceText.GetString(850279), tagged.Rank);
				OpenFeature(key, intent);
			}
			else if (key == ResourceText.GetString(850411))
				OpenFeatureActivity(key, typeof(EcmToolActivity));
			else if (key == ResourceText.GetString(850405))
				OpenFeatureActivity(key, typeof(FuelPumpSettingsActivity));
			else if (key == ResourceText.GetString(850390))
				OpenFeatureActivity(key, typeof(TcmToolActivity));
			else if (key == ResourceText.GetString(850373))
				OpenFeatureActivity(key, typeof(TpmsToolActivity));
			else if (key == ResourceText.GetString(850355))
				OpenFeatureActivity(key, typeof(FuelPumpMainActivity));
			else if (key == ResourceText.GetString(850341))
				OpenFeatureActivity(key, typeof(TractionControlActivity2));
			else if (key == ResourceText.GetString(850316))
				OpenFeatureActivity(key, typeof(MainActivity5));
			else if (key == ResourceText.GetString(850303))
				OpenFeatureActivity(key, typeof(MainActivity4));
			else if (key == ResourceText.GetString(850282))
			{
				// A locked catalog shows the license dialog instead. That dialog leads to the
				// vehicle list, whose Ok result restarts the run.
				if (LoggingPreferencesManager.Instance.Catalog.IsLocked)
					ShowLicenseDialog();
				else
					OpenFeatureActivity(key, typeof(QuickListActivity));
			}
			else
				Activity.ShowErrorMessage(ResourceText.GetString(850257));
		}

		/// <summary>
		/// Returns silently while another feature is open. The resource is loaded before the
		/// activity starts, and the guard is set afterward.
		/// </summary>
		void OpenFeature(String resourceName, Intent intent)
		{
			if (featureOpen)
				return;
			if (resourceName != null)
				LoggingPreferencesManager.Instance.LoadResource(resourceName);
			Activity.StartActivityOnce(intent, RCI_FEATURE);
			featureOpen = true;
		}

		void OpenFeatureActivity(String resourceName, Type activityType)
		{
			OpenFeature(resourceName, new Intent(Activity, activityType));
		}

		void OnRetryClick(Object sender, EventArgs e)
		{
			Start();
		}

		void OnManualSelectClick(Object sender, EventArgs e)
		{
			// The result comes back as RCI_MANUAL_SELECTION and sets selectedVehicle.
			Activity.StartActivityOnce(typeof(ManualSelectionActivity), RCI_MANUAL_SELECTION);
		}

		void OnCancelClick(Object sender, EventArgs e)
		{
			// Disabling the button makes cancel a single action per run. RunAsync enables it again
			// on the next run.
			cancellation.Cancel();
			Activity.FindViewById<Button>(CancelButtonId).Enabled = false;
		}

		/// <summary>
		/// Wraps ConnectAsync with IsBusy and BeginBatch/EndBatch. EndBatch and the IsBusy reset
		/// run only after ConnectAsync returns.
		/// </summary>
		async Task RunAsync()
		{
			IsBusy = true;
			LoggingPreferencesManager.Instance.BeginBatch();
			// Needed because OnCancelClick leaves the button disabled after a previous cancel.
			Activity.FindViewById<Button>(CancelButtonId).Enabled = true;
			await ConnectAsync();
			LoggingPreferencesManager.Instance.EndBatch();
			IsBusy = false;
		}

		/// <summary>
		/// The stages are: open the session if needed, load the vehicle, then switch to the
		/// selected vehicle or initialize. Each stage has its own failure panel.
		/// </summary>
		async Task ConnectAsync()
		{
			try
			{
				// After a successful open, a retry skips this stage.
				if (!LoggingPreferencesManager.Instance.HasSession)
				{
					ShowMessage(ResourceText.GetString(844435), false);
					await LoggingPreferencesManager.Instance.OpenAsync(SessionKey);
				}
			}
			catch
			{
				// Any failure to open is shown with an empty body and no manual button.
				ShowDetailsState(ResourceText.GetString(844404), "", false);
				return;
			}

			try
			{
				ShowMessage(ResourceText.GetString(844365), false);
				ModuleKind kind = await LoggingPreferencesManager.Instance.LoadVehicleAsync();
				// Only None continues to the next stage. Every other kind shows a notice, may
				// launch another screen, and ends this run.
				switch (kind)
				{
					case ModuleKind.None:
						break;
					case ModuleKind.Engine:
						// The notice stays under the passcode screen, and an Ok result calls Start
						// again.
						ShowPasscodeNotice();
						RequestEnginePasscode();
						return;
					case ModuleKind.Transmission:
						ShowPasscodeNotice();
						RequestTransmissionPasscode();
						return;
					case ModuleKind.Brakes:
						ShowFirmwareNotice();
						ShowUpgradeDialog();
						return;
					case ModuleKind.Body:
						ShowFirmwareNotice();
						ShowRegisterDialog();
						return;
					case ModuleKind.Chassis:
						ShowDetailsState(ResourceText.GetString(844335), ResourceText.GetString(844308), false);
						return;
					case ModuleKind.Gateway:
						ShowDetailsState(ResourceText.GetString(844335), ResourceText.GetString(844771), false);
						return;
					default:
						ShowDetailsState(ResourceText.GetString(844724), ResourceText.GetString(844709), false);
						return;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.Message);
				ShowDetailsState(ResourceText.GetString(844675), "", false);
				return;
			}

			// This path has no separate OperationCanceledException catch, so a cancel here shows
			// the same failure panel as any other error.
			if (selectedVehicle != null)
			{
				try
				{
					cancellation = new CancellationTokenSource();
					await LoggingPreferencesManager.Instance.SwitchVehicleAsync(selectedVehicle, new StatusHandler(ReportStatus), cancellation.Token);
					ShowFeatureList();
					screenMode = ScreenMode.List;
				}
				catch (Exception ex)
				{
					Trace.TraceError(ex.Message);
					ShowDetailsState(ResourceText.GetString(844724), ResourceText.GetString(844632), false);
				}
				return;
			}

			// The parameter warning is launched only after the list is drawn.
			try
			{
				cancellation = new CancellationTokenSource();
				await LoggingPreferencesManager.Instance.InitializeAsync(new StatusHandler(ReportStatus), cancellation.Token);
				ShowFeatureList();
				ShowParameterWarning();
				screenMode = ScreenMode.List;
			}
			catch (OperationCanceledException)
			{
				// A cancelled initialize shows a title with no body.
				ShowDetailsState(ResourceText.GetString(844556), "", false);
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.Message);
				// Only this failure shows the manual button. A vehicle chosen there sets
				// selectedVehicle and restarts, taking the SwitchVehicleAsync path.
				ShowDetailsState(ResourceText.GetString(844017), ResourceText.GetString(843997), true);
			}
		}

		/// <summary>
		/// Unlike ShowDetails, this also records Details as the mode, so a rebuild redraws this
		/// panel.
		/// </summary>
		void ShowDetailsState(String title, String text, Boolean showManual = false)
		{
			ShowDetails(title, text, showManual);
			screenMode = ScreenMode.Details;
		}

		void ShowFirmwareNotice()
		{
			ShowDetailsState(ResourceText.GetString(850255), ResourceText.GetString(850239), false);
		}

		void ShowPasscodeNotice()
		{
			ShowDetailsState(ResourceText.GetString(851696), ResourceText.GetString(851681), false);
		}

		/// <summary>
		/// Adapts ShowMessage to StatusHandler. The progress value is not used.
		/// </summary>
		void ReportStatus(String message, Int32 progress, Boolean canCancel)
		{
			ShowMessage(message, canCancel);
		}

		/// <summary>
		/// Both passcode requests put the same extras and differ only in request code. The result
		/// returns to the engine branch of OnActivityResult.
		/// </summary>
		void RequestEnginePasscode()
		{
			var intent = new Intent(Activity, typeof(PasscodeActivity));
			intent.PutExtra(ResourceText.GetString(856774), SessionKey);
			intent.PutExtra(ResourceText.GetString(856756), ResourceText.GetString(856731));
			Activity.StartActivityOnce(intent, RCI_PASSCODE_ENGINE);
		}

		void RequestTransmissionPasscode()
		{
			var intent = new Intent(Activity, typeof(PasscodeActivity));
			intent.PutExtra(ResourceText.GetString(856774), SessionKey);
			intent.PutExtra(ResourceText.GetString(856756), ResourceText.GetString(856731));
			Activity.StartActivityOnce(intent, RCI_PASSCODE_TRANSMISSION);
		}

		/// <summary>
		/// The dialog cannot be dismissed by back or by touching outside it, and its negative
		/// button does nothing. The positive button opens the firmware screen without a request
		/// code, so no result returns.
		/// </summary>
		void ShowUpgradeDialog()
		{
			new AlertDialog.Builder(Activity)
				.SetTitle(ResourceText.GetString(851557))
				.SetMessage(ResourceText.GetString(851532))
				.SetCancelable(false)
				.SetPositiveButton(ResourceText.GetString(851924), OnUpgradeClick)
				.SetNegativeButton(ResourceText.GetString(851912), (sender, e) => { })
				.Show();
		}

		void OnUpgradeClick(Object sender, DialogClickEventArgs e)
		{
			Activity.StartActivityOnce(typeof(FirmwareUpdateActivity));
		}

		/// <summary>
		/// Built the same way as the upgrade dialog, and its positive button also opens the
		/// firmware screen.
		/// </summary>
		void ShowRegisterDialog()
		{
			new AlertDialog.Builder(Activity)
				.SetTitle(ResourceText.GetString(851917))
				.SetMessage(ResourceText.GetString(851892))
				.SetCancelable(false)
				.SetPositiveButton(ResourceText.GetString(851764), OnRegisterClick)
				.SetNegativeButton(ResourceText.GetString(851752), (sender, e) => { })
				.Show();
		}

		void OnRegisterClick(Object sender, DialogClickEventArgs e)
		{
			Activity.StartActivityOnce(typeof(FirmwareUpdateActivity));
		}

		/// <summary>
		/// Built the same way. Its positive button opens the vehicle list with a request code, so
		/// the choice comes back to OnActivityResult.
		/// </summary>
		void ShowLicenseDialog()
		{
			new AlertDialog.Builder(Activity)
				.SetTitle(ResourceText.GetString(851757))
				.SetMessage(ResourceText.GetString(851741))
				.SetCancelable(false)
				.SetPositiveButton(ResourceText.GetString(851124), OnLicenseClick)
				.SetNegativeButton(ResourceText.GetString(851108), (sender, e) => { })
				.Show();
		}

		void OnLicenseClick(Object sender, DialogClickEventArgs e)
		{
			// An Ok result stores the chosen vehicle in selectedVehicle and restarts through
			// Start.
			Activity.StartActivityOnce(typeof(VehicleListActivity), RCI_VEHICLE_LIST);
		}
	}
}
