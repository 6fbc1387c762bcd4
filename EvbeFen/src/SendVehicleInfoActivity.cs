/*
 * Collects vehicle details and each ECU's calibration status on one list screen, then posts them
 * to a cloud service along with any matching tuning files. On creation the screen builds an
 * EcuSelection for each catalog module that has a protocol type, marks which ones need a ROM dump,
 * looks up calibration files and fills the list. Taps open choice or text dialogs whose results
 * flow through SetField back into a field, its list row and the send button state. Tapping an ECU
 * that still needs a dump starts FlashActivity, and its return reruns the calibration lookup and
 * redraws the screen. Submit adds the vehicle, then uploads each found calibration file; an
 * authorization failure opens login and retries after a successful login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using EvbeFen;
using EvbeFen.Android;
using EvbeFen.WebApi;
using EvbeFen.WebApi.EvbeFenCloud;

using DrareTo.Droid;


/// <summary>
/// The activity only names its presenter type; all screen logic lives in the nested
/// VehicleInfoScreen returned by PresenterType.
/// </summary>
[Activity(Label = "Send vehicle info")]
class SendVehicleInfoActivity : PresenterActivity
{
    protected override Type PresenterType
    {
        get { return typeof(VehicleInfoScreen); }
    }

    private class VehicleInfoScreen : ActivityHostBase<SendVehicleInfoActivity>
    {
        /// <summary>
        /// Request codes let OnActivityResult tell a return from the flash screen apart from a
        /// return from login.
        /// </summary>
        private const int FlashRequestCode = 0;
        private const int LoginRequestCode = 1;

        /// <summary>
        /// Rows currently bound to the adapter; an index here equals the list position, which
        /// OnItemClick and SetField rely on.
        /// </summary>
        private QuickListItem[] items;
        /// <summary>
        /// Per-ECU state computed once in OnCreateWithState, except Calibration, which
        /// FindCalibrations refreshes after each flash return.
        /// </summary>
        private class EcuSelection
        {
            private EcuDefinition ecu;
            /// <summary>
            /// True when the ECU reports a calibration ID but the runner has no match for it.
            /// </summary>
            private bool romDumpRequired;
            private bool canDumpRom;
            /// <summary>
            /// Tuning file that matches the selected vehicle and this ECU's calibration ID, or null
            /// when none is found or the ECU has no ID.
            /// </summary>
            private LoaderSettings calibration;

            public EcuDefinition Ecu
            {
                get { return ecu; }
                set { ecu = value; }
            }

            public bool RomDumpRequired
            {
                get { return romDumpRequired; }
                set { romDumpRequired = value; }
            }

            public bool CanDumpRom
            {
                get { return canDumpRom; }
                set { canDumpRom = value; }
            }

            public LoaderSettings Calibration
            {
                get { return calibration; }
                set { calibration = value; }
            }
        }

        private EcuSelection[] ecus;

        /// <summary>
        /// Decides whether the six extra vehicle rows are shown in BuildList and required by
        /// UpdateSendButton.
        /// </summary>
        private bool anyRomDumpRequired;
        /// <summary>
        /// Each vehicle field stays null until the user picks or types a value; a null shows
        /// placeholder text in its row.
        /// </summary>
        private string make;
        private string model;
        private string year;
        private string fuelType;
        private string transmission;
        private string wheelDrive;
        private string region;
        private string engineDisplacement;
        /// <summary>
        /// Set only after a fully successful Submit; it then ignores list taps and keeps the send
        /// button disabled.
        /// </summary>
        private bool isSent;

        private TestRunner Runner
        {
            // The cast throws InvalidCastException if the current device is not a TestRunner.
            get { return (TestRunner)LoggingPreferencesManager.Instance.Device; }
        }

        private ListView listView;
        private Button sendButton;

        private ListView ItemList
        {
            get { return listView; }
            set { listView = value; }
        }

        private Button SendButton
        {
            get { return sendButton; }
            set { sendButton = value; }
        }
        #region Lifecycle

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            Android.Widget.LinearLayout footer = default(Android.Widget.LinearLayout);

            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.SendVehicleInfo);

            Android.Widget.Toolbar toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            Activity.SetActionBar(toolbar);

            // Modules without a protocol type are left out entirely, so they get no row and are
            // not reported.
            ecus = (from module in LoggingPreferencesManager.Instance.Catalog.Modules
                         where module.HasProtocolType
                         select new EcuSelection{Ecu = module}).ToArray();

            for (int idx = 0; idx < ecus.Length; idx++)
            {
                EcuSelection selection = ecus[idx];
                var ecu = selection.Ecu;
                var calId = LoggingPreferencesManager.Instance.CalibrationIds[ecu];
                // A missing calibration ID never requires a dump, because there is nothing to
                // compare against the runner's matches.
                selection.RomDumpRequired = (calId != null && !Runner.HasMatches(ecu, calId));
                selection.CanDumpRom = Runner.CanRun(ecu);
            }
            anyRomDumpRequired = ecus.Any(x => x.RomDumpRequired);

            // Must run after ecus is filled so that Calibration is set before the list and the
            // button read it.
            FindCalibrations();

            // Add a footer with a send button.
            SendButton = new Button(Activity) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent), Text = ResourceText.GetString(874377) + LoggingPreferencesManager.Instance.Settings.Tuner.Name };
            footer = new LinearLayout(Activity) { LayoutParameters = new ListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
            footer.SetGravity(Android.Views.GravityFlags.Center);
            footer.AddView(SendButton);
            // The button has to exist before UpdateSendButton writes its Enabled state.
            UpdateSendButton();

            ItemList = Activity.FindViewById<ListView>(Resource.Id.list);
            // The footer is added before BuildList assigns the adapter; its position equals
            // items.Length, which OnItemClick uses to ignore taps on it.
            ItemList.AddFooterView(footer);
            BuildList();

            ItemList.ItemClick += OnItemClick;
            SendButton.Click += OnSendClick;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                // Handled whatever the result code is: a finished dump may have produced a new
                // file, so calibrations are rescanned and the list and button redrawn.
                case FlashRequestCode:
                    FindCalibrations();
                    BuildList();
                    UpdateSendButton();
                    break;

                case LoginRequestCode:
                    // Only a successful login retries the submission; Forget starts the task
                    // without awaiting it.
                    if (resultCode == Result.Ok) Submit().Forget();
                    break;
            }
        }
        #endregion
        #region Utils

        /// <summary>
        /// Rebuilds every row from scratch: the vehicle rows, six more when any dump is required,
        /// then a header and one row per ECU tagged with its FamilyName.
        /// </summary>
        private void BuildList()
        {
            System.Collections.Generic.List<QuickListItem> list = new System.Collections.Generic.List<QuickListItem>();

            // This row has a null tag, so the tag checks in OnItemClick skip it.
            list.Add(new QuickListNameValue(ResourceText.GetString(874368), LoggingPreferencesManager.Instance.SelectedName, null));
            list.Add(
                new QuickListNameValue(
                    ResourceText.GetString(874372), 
                    make ?? ResourceText.GetString(874363), 
                    ResourceText.GetString(874372)
                    )
                );
            list.Add(
                new QuickListNameValue(
                    ResourceText.GetString(874345), 
                    model ?? ResourceText.GetString(874351), 
                    ResourceText.GetString(874345)
                    )
                );

            if (anyRomDumpRequired)
            {
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874330), 
                        year ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(874330)
                        )
                    );
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874321), 
                        fuelType ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(874315)
                        )
                    );
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874306), 
                        transmission ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(874292)
                        )
                    );
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874279), 
                        wheelDrive ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(874259)
                        )
                    );
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874252), 
                        region ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(874252)
                        )
                    );
                list.Add(
                    new QuickListNameValue(
                        ResourceText.GetString(874245), 
                        engineDisplacement ?? ResourceText.GetString(874363), 
                        ResourceText.GetString(873708)
                        )
                    );
            }

            // Now add the actual ECUs.
            list.Add(new QuickListHeader(ResourceText.GetString(873681)));

            EcuSelection[] selections = ecus;
            for (int i = 0; i < selections.Length; i++)
            {
                EcuSelection selection = selections[i];
                EcuDefinition ecu = selection.Ecu;
                string label = LoggingPreferencesManager.Instance.CalibrationIds[ecu] ?? ResourceText.GetString(873669);

                string value;
                // Rows read the label alone when no dump is needed, the label plus a suffix when a
                // file was found, a prompt when the ECU can still be dumped, and the label plus
                // another suffix when it cannot.
                if (!selection.RomDumpRequired)
                {
                    value = label;
                }
                else
                {
                    if (selection.Calibration != null)
                    {
                        value = label + ResourceText.GetString(873671);
                    }
                    else
                    {
                        value = selection.CanDumpRom ? ResourceText.GetString(873652) : label + ResourceText.GetString(873663);
                    }
                }

                list.Add(new QuickListNameValue(ecu.FamilyName, value, ecu.FamilyName));
            }
            // Items and adapter are replaced together so that list positions keep matching array
            // indexes.
            items = list.ToArray();

            ItemList.Adapter = new QuickListAdapter(Activity, items);
        }

        private void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            if (isSent) return;
            // A tap on the footer reports position items.Length and is dropped here.
            if (e.Position >= items.Length) return;

            // The tag is compared with resource strings; each match opens a dialog whose callback
            // writes one field through SetField for the tapped position.
            string tag = (string)items[e.Position].Tag;
            if (tag != null)
            {
                if (tag == ResourceText.GetString(873636))
                {
                    ShowChoiceDialog(ResourceText.GetString(873636), make, StringTables.PrimaryNames, x => SetField(ref make, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873627))
                {
                    ShowTextDialog(ResourceText.GetString(873627), model, x => SetField(ref model, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873617))
                {
                    ShowChoiceDialog(ResourceText.GetString(873617), year, GetYears(), x => SetField(ref year, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873620))
                {
                    ShowChoiceDialog(ResourceText.GetString(873557), fuelType, StringTables.SecondaryNames, x => SetField(ref fuelType, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873615))
                {
                    ShowChoiceDialog(ResourceText.GetString(873551), transmission, StringTables.TertiaryNames, x => SetField(ref transmission, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873598))
                {
                    ShowChoiceDialog(ResourceText.GetString(873521), wheelDrive, StringTables.QuaternaryNames, x => SetField(ref wheelDrive, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873579))
                {
                    ShowChoiceDialog(ResourceText.GetString(873579), region, StringTables.QuinaryNames, x => SetField(ref region, x, e.Position));
                    return;
                }
                if (tag == ResourceText.GetString(873568))
                {
                    ShowNumberDialog(ResourceText.GetString(873517), engineDisplacement, x => SetField(ref engineDisplacement, x, e.Position));
                    return;
                }
            }

            // Two ECUs sharing a FamilyName resolve to the first of them. A tag matching no ECU
            // gives null and the tap is ignored.
            var selection = ecus.FirstOrDefault(x => x.Ecu.FamilyName == tag);
            // Flashing starts only when a dump is needed, possible and no file exists yet, which
            // is the same condition that disables sending in UpdateSendButton.
            if ((selection != null) && selection.RomDumpRequired && selection.CanDumpRom && (selection.Calibration == null))
            {
                var ecu = selection.Ecu;

                Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(FlashActivity));
                intent.PutExtra(ResourceText.GetString(873492), (int)ecu.EcuType);
                intent.PutExtra(ResourceText.GetString(873484), true);
                // The result comes back through OnActivityResult with FlashRequestCode.
                Activity.StartActivityOnce(intent, FlashRequestCode);
            }
        }

        private void OnSendClick(object sender, EventArgs e)
        {
            Submit().Forget();
        }

        /// <summary>
        /// Passing the field by ref lets one helper update any vehicle field; the row value is
        /// patched in place and only that row refreshed, with no full rebuild.
        /// </summary>
        private void SetField(ref string field, string value, int position)
        {
            field = value;
            ((QuickListNameValue)items[position]).Value = field;
            ItemList.RefreshListItem(position);
            UpdateSendButton();
        }

        private void ShowChoiceDialog(string title, string current, string[] options, Action<string> onSelected)
        {
            string[] choices = options;
            // IndexOf gives -1 when current is null or not among the options, which leaves no item
            // preselected.
            int selectedIndex = Array.IndexOf(choices, current);

            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetSingleChoiceItems(choices, selectedIndex, (dialog, args) =>
                {
                    ((AlertDialog)dialog).Dismiss();
                    // The dialog is dismissed before the callback, and args.Which indexes the same
                    // array shown to the user.
                    onSelected(choices[args.Which]);
                })
                .SetNegativeButton(ResourceText.GetString(873479), (dialog, args) => { });

            builder.Create().Show();
        }

        private void ShowTextDialog(string title, string current, Action<string> onConfirmed)
        {
            ShowInputDialog(title, current, InputTypes.ClassText, onConfirmed);
        }

        private void ShowNumberDialog(string title, string current, Action<string> onConfirmed)
        {
            ShowInputDialog(title, current, InputTypes.ClassNumber, onConfirmed);
        }

        private void ShowInputDialog(string title, string current, Android.Text.InputTypes inputType, Action<string> onConfirmed)
        {
            // A null current value shows an empty box; confirming passes the text exactly as
            // typed, including an empty string.
            EditText inputField = new EditText(Activity) { Text = current ?? "", InputType = inputType };

            var dialog = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetView(inputField)
                .SetPositiveButton(ResourceText.GetString(873980), (sender, args) => onConfirmed(inputField.Text))
                .SetNegativeButton(ResourceText.GetString(873969), (sender, args) => { })
                .Create();
            // Makes the soft keyboard appear as soon as the dialog opens.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.Show();

            inputField.RequestFocus();
        }

        private string[] GetYears()
        {
            int firstYear = 2000;
            // The count covers the years from 2000 up to the current year inclusive, so a current
            // year 10 past 2000 gives 11 entries; they are reversed so the newest comes first.
            int count = DateTime.Now.Year - firstYear + 1;
            return Enumerable.Range(firstYear, count).Reverse().Select(x => x.ToString()).ToArray();
        }

        private void UpdateSendButton()
        {
            // Sending is blocked once sent, when make or model is blank, or when a required extra
            // field is blank.
            bool enabled = !isSent;

            if (AnyBlank(make, model))
            {
                enabled = false;
            }

            if (anyRomDumpRequired && AnyBlank(year, fuelType, transmission, wheelDrive, region, engineDisplacement))
            {
                enabled = false;
            }

            var selections = ecus;
            for (int i = 0; i < selections.Length; i++)
            {
                var selection = selections[i];
                // Only ECUs that need a dump, can be dumped and have no file yet block sending;
                // ECUs that cannot be dumped never block it.
                if (!selection.RomDumpRequired || !selection.CanDumpRom || selection.Calibration != null) continue;
                enabled = false;
            }

            SendButton.Enabled = enabled;
        }

        private bool AnyBlank(params string[] values)
        {
            // Null, empty and whitespace-only values all count as blank.
            return values.Any(string.IsNullOrWhiteSpace);
        }

        private void FindCalibrations()
        {
            var selections = ecus;
            int i = 0;
            while (i < selections.Length)
            {
                var selection = selections[i];
                EcuDefinition ecu = selection.Ecu;
                string calId = LoggingPreferencesManager.Instance.CalibrationIds[ecu];
                // An ECU without a calibration ID keeps its previous Calibration, which is null
                // from construction.
                if (calId != null)
                {
                    selection.Calibration = TuningFiles.FindMatchingFile(LoggingPreferencesManager.Instance.SelectedName, calId);
                }
                i++;
            }
        }

        private async System.Threading.Tasks.Task Submit()
        {
            // Checks every calibration ID in the preferences map, not only the listed ECUs; it
            // returns before IsBusy is set, so there is nothing to reset.
            if (LoggingPreferencesManager.Instance.CalibrationIds.Any(x => x.Value == null))
            {
                ShowError(ResourceText.GetString(873831));
                return;
            }

            IsBusy = true;

            try
            {
                CloudApiClient client = new CloudApiClient();
                client.AuthToken = LoggingPreferencesManager.Instance.Settings.Account.AccessToken;

                int tunerId = LoggingPreferencesManager.Instance.Settings.Tuner.Id;
                Activity.ShowProgress(ResourceText.GetString(873730), -1);
                VehicleInfo vehicleInfo = CreateVehicleInfo();

                // The vehicle is created first, and the uploads that follow refer to it by its
                // Vin.
                await client.AddVehicle(tunerId, vehicleInfo, CancellationToken.None);

                var selections = ecus;
                for (int i = 0; i < selections.Length; i++)
                {
                    var selection = selections[i];
                    // ECUs with no found file are skipped here; their details already went with
                    // AddVehicle.
                    if (selection.Calibration == null) continue;

                    var ecu = selection.Ecu;
                    string calId = LoggingPreferencesManager.Instance.CalibrationIds[ecu];

                    Activity.ShowProgress(ResourceText.GetString(875247) + calId + ResourceText.GetString(875228), -1);

                    var ecuType = ecu.EcuType;
                    // Same uppercase transform as CreateEcuInfo, so the upload and the vehicle
                    // record name the ECU type the same way.
                    string typeName = ecuType.ToString().ToUpper();

                    await client.UploadFlashFile(tunerId, vehicleInfo.Vin, calId, typeName, selection.Calibration.Name, CancellationToken.None);
                }
                // Reached only when every upload succeeds; a failure partway leaves earlier
                // uploads done and isSent false, so the user can send again.
                MarkSent();
                ShowSuccess();
            }
            catch (Exception ex)
            {
                if (ex is System.Net.WebException)
                {
                    ShowError(ResourceText.GetString(875216));
                }
                else if (ex is UnauthorizedException)
                {
                    // An expired token opens the login screen; the upload is rerun from
                    // OnActivityResult after a successful login.
                    Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(LoginActivity));
                    intent.PutExtra(ResourceText.GetString(875149), true);
                    Activity.StartActivityOnce(intent, LoginRequestCode);
                }
                else if (ex is ApiException)
                {
                    ShowError(ex.Message);
                }
                else
                {
                    ShowError(ResourceText.GetString(875131));
                    Diagnostics2.ReportException(ex, null);
                }
                // Every caught failure is traced, whichever branch above handled it.
                System.Diagnostics.Trace.TraceError(ResourceText.GetString(875110) + ex.Message);
            }

            // Runs after success and after a caught failure alike, so progress is hidden and the
            // busy flag cleared in both cases.
            Activity.HideProgress();
            IsBusy = false;
        }

        private VehicleInfo CreateVehicleInfo()
        {
            // Year and EngineDisplacement are parsed from their strings and stay null when unset;
            // non-numeric text makes int.Parse throw FormatException, which Submit's general catch
            // branch reports.
            VehicleInfo vehicleInfo = new VehicleInfo
            {
                Vin = LoggingPreferencesManager.Instance.SelectedName,
                Make = make,
                Model = model,
                Year = year == null ? default(int?) : int.Parse(year),
                FuelType = fuelType,
                Transmission = transmission,
                WheelDrive = wheelDrive,
                Region = region,
                EngineDisplacement = engineDisplacement == null ? default(int?) : int.Parse(engineDisplacement),
                Ecus = (from selection in ecus select CreateEcuInfo(selection)).ToArray()
            };
            return vehicleInfo;
        }

        private EcuInfo CreateEcuInfo(EcuSelection selection)
        {
            EcuDefinition ecu = selection.Ecu;

            EcuType ecuType = ecu.EcuType;
            string typeName = ecuType.ToString().ToUpper();

            string calId = LoggingPreferencesManager.Instance.CalibrationIds[ecu];

            // CanDumpRom is filled from whether a calibration file was found, not from the
            // selection's own CanDumpRom.
            var ecuInfo = new EcuInfo
            {
                Type = typeName,
                CalId = calId,
                RomDumpRequired = selection.RomDumpRequired,
                CanDumpRom = selection.Calibration != null
            };
            return ecuInfo;
        }

        private void ShowError(string message)
        {
            // All errors share one title and differ only in the message.
            ShowMessage(ResourceText.GetString(873974), message);
        }

        private void ShowSuccess()
        {
            ShowMessage(
                ResourceText.GetString(873964), 
                ResourceText.GetString(873956)
                );
        }

        private void ShowMessage(string title, string message)
        {
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetNeutralButton(ResourceText.GetString(873826), (sender, args) => { })
                .Create().Show();
        }

        private void MarkSent()
        {
            // Disables the send button right away through UpdateSendButton.
            isSent = true;
            UpdateSendButton();
        }

        #endregion
    }
}
