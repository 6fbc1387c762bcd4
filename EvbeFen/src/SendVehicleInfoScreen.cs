/*
 * Lets the user fill in vehicle details and pick ECUs, then uploads them to the cloud API, either
 * as a new vehicle record for the current tuner or as an update to the record behind a product
 * code. Init builds one ListEntry per supported ECU, and ViewDidLoad marks which need a ROM dump,
 * attaches any dump files found and builds the list and footer button. Row taps open pick-list,
 * text or number dialogs whose results go through UpdateValue, which refreshes the row and re-runs
 * EnableFields to gate the button. The button runs SaveVehicleAsync or SendVehicleAsync; both end
 * in MarkSaved, after which the screen is read-only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.WebApi.EvbeFenCloud;
using Google.Android.Material.Button;

internal class SendVehicleInfoScreen : HudViewControllerBase
{

    /// <summary>
    /// Per-ECU state for one row: the definition it came from, whether a ROM dump is wanted,
    /// whether the ECU is locked, and the dump file found for it (null if none).
    /// </summary>
    class ListEntry
    {
        private EcuInfo2 _definition;
        private bool _isSelected;
        private bool _isLocked;
        private ValueEntry _contents;

        public EcuInfo2 Definition
        {
            get => _definition;
            set => _definition = value;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => _isSelected = value;
        }

        public bool IsLocked
        {
            get => _isLocked;
            set => _isLocked = value;
        }

        public ValueEntry Contents
        {
            get => _contents;
            set => _contents = value;
        }
    }

    /// <summary>
    /// Rows currently bound to the adapter; list positions index straight into this array, which
    /// UpdateValue and OnItemClick rely on, so it must be rebuilt together with the adapter.
    /// </summary>
    QuickListItem[] _items;
    ListEntry[] _selectableEcus;
    /// <summary>
    /// Computed once in ViewDidLoad; when true, UpdateList adds the six engine-detail rows and
    /// EnableFields also requires them to be filled.
    /// </summary>
    bool _anySelected;
    string _manufacturer;
    string _modelName;
    string _engineYear;
    string _fuelType;
    string _transmission;
    string _drivetrain;
    string _region;
    string _engineNumber;
    /// <summary>
    /// Set only by MarkSaved and never cleared here; once true, row taps are ignored and the save
    /// button stays disabled.
    /// </summary>
    bool _saved;
    ListView _list;
    Button _readWriteButton;
    string _productCode;

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    ListView _listView
    {
        get => _list;
        set => _list = value;
    }

    Button _readWriteClusterButton
    {
        get => _readWriteButton;
        set => _readWriteButton = value;
    }

    /// <summary>
    /// Casts the current session, so a session of any other type throws InvalidCastException on
    /// first use.
    /// </summary>
    AppState Programmer
    {
        get => (AppState)SettingsManager.Instance.CurrentSession;
    }

    /// <summary>
    /// A non-null code switches the screen to update mode: a different title and button text, and
    /// OnSaveClicked sends to the existing record instead of adding a vehicle. It must be set
    /// before Init, which reads it.
    /// </summary>
    public string ProductCode
    {
        get => _productCode;
        set => _productCode = value;
    }

    public override void Init()
    {
        base.Init();

        if (ProductCode != null)
        {
            Title = StringTable.GetString(100275);
        }
        else
        {
            Title = StringTable.GetString(100304);
        }

        // Only supported entries become rows; the order of the vehicle's entries is kept, and it
        // sets the order of the ECU rows and of the Ecus array sent later.
        _selectableEcus = SettingsManager.Instance.CurrentVehicle.Entries
            .Where(e => e.IsSupported)
            .Select(e => new ListEntry() { Definition = e })
            .ToArray();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(_listView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        bool forceRomDumps = SettingsManager.Instance.Settings.ForceRomDumps;
        ListEntry[] selectableEcus = _selectableEcus;
        for (int position = 0; position < selectableEcus.Length; ++position)
        {
            ListEntry e = selectableEcus[position];
            EcuInfo2 definition = e.Definition;
            string calId = SettingsManager.Instance.ItemNames[definition];
            // A dump is requested only for an ECU with a known calibration ID, and then only if no
            // original ROM is stored for that ID, unless the ForceRomDumps setting overrides that
            // check.
            e.IsSelected = calId != null && (!Programmer.HasOriginalRom(definition, calId) || forceRomDumps);
            e.IsLocked = Programmer.IsLocked(definition);
        }

        // Must run after the selection loop and before UpdateList and EnableFields, which both
        // branch on it.
        _anySelected = _selectableEcus.Any(x => x.IsSelected);
        // Attaches dump files independently of IsSelected, so an unselected ECU can still carry
        // Contents and be uploaded by SaveVehicleAsync.
        LoadRomDumps();

        var buttonName = ProductCode != null ? StringTable.GetString(99964) : StringTable.GetString(99902) + SettingsManager.Instance.Settings.Tuner.Name;

        _readWriteClusterButton = new MaterialButton(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent
            ),
            Text = buttonName
        };

        LinearLayout footer = new(Activity)
        {
            LayoutParameters = new AbsListView.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent
            ),
        };

        footer.SetGravity(GravityFlags.Center);
        footer.AddView(_readWriteClusterButton);
        // The button has to exist before this call because EnableFields sets its Enabled state.
        EnableFields();

        // The footer is not selectable, so taps on it do not reach OnItemClick with a position
        // past the end of _items.
        _listView.AddFooterView(footer, null, false);
        UpdateList();

        _listView.ItemClick += OnItemClick;
        _readWriteClusterButton.Click += OnSaveClicked;
    }

    /// <summary>
    /// Rebuilds every row: three fixed rows, six more when _anySelected, a header, then one row per
    /// ECU tagged with its definition name. The third argument of each row is the tag OnItemClick
    /// dispatches on; the VIN row has a null tag and matches no branch.
    /// </summary>
    void UpdateList()
    {
        List<QuickListItem> items = new();

        items.Add(new QuickListNameValue(
            StringTable.GetString(100038),
            SettingsManager.Instance.ReadValue,
            null
        ));

        // Unset fields show a placeholder string instead of null; the placeholder is display-only
        // and the backing field stays null.
        items.Add(new QuickListNameValue(
            StringTable.GetString(99678),
            _manufacturer ?? StringTable.GetString(99800),
            StringTable.GetString(99678)
        ));

        items.Add(new QuickListNameValue(
            StringTable.GetString(99778),
            _modelName ?? StringTable.GetString(99836),
            StringTable.GetString(99778)
        ));

        if (_anySelected)
        {
            items.Add(new QuickListNameValue(
                StringTable.GetString(99823),
                _engineYear ?? StringTable.GetString(99800),
                StringTable.GetString(99823)
            ));

            items.Add(new QuickListNameValue(
                StringTable.GetString(99818),
                _fuelType ?? StringTable.GetString(99800),
                StringTable.GetString(99452)
            ));

            items.Add(new QuickListNameValue(
                StringTable.GetString(101144),
                _transmission ?? StringTable.GetString(99800),
                StringTable.GetString(101126)
            ));

            items.Add(new QuickListNameValue(
                StringTable.GetString(101173),
                _drivetrain ?? StringTable.GetString(99800),
                StringTable.GetString(101212)
            ));

            items.Add(new QuickListNameValue(
                StringTable.GetString(101217),
                _region ?? StringTable.GetString(99800),
                StringTable.GetString(101217)
            ));

            items.Add(new QuickListNameValue(
                StringTable.GetString(101268),
                _engineNumber ?? StringTable.GetString(99800),
                StringTable.GetString(100872)
            ));
        }

        items.Add(new QuickListHeader(
            StringTable.GetString(100917)
        ));

        foreach (var selectableEcu in _selectableEcus)
        {
            EcuInfo2 definition = selectableEcu.Definition;
            string ecuName = SettingsManager.Instance.ItemNames[definition] ?? StringTable.GetString(100897);

            string value;
            // An unselected ECU shows just its name. A selected one gets a suffix when a dump file
            // was found, another suffix when it is unlocked with no dump, and a fixed message
            // alone when it is locked with no dump, the case that also blocks the save button.
            if (selectableEcu.IsSelected)
            {
                if (selectableEcu.Contents != null)
                {
                    value = ecuName + StringTable.GetString(101064);
                }
                else if (!selectableEcu.IsLocked)
                {
                    value = ecuName + StringTable.GetString(101056);
                }
                else
                {
                    value = StringTable.GetString(100657);
                }
            }
            else
            {
                value = ecuName;
            }

            items.Add(new QuickListNameValue(
                definition.Name,
                value,
                definition.Name
            ));
        }

        _items = items.ToArray();
        _listView.Adapter = new QuickListAdapter(Activity, _items);
    }

    /// <summary>
    /// Compares the tapped row's tag with string-table entries; each matching branch opens a dialog
    /// whose callback writes one backing field through UpdateValue at the same position. Any other
    /// tag is looked up as an ECU name.
    /// </summary>
    void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        if (_saved)
        {
            return;
        }

        string tag = (string)_items[e.Position].Tag;

        if (tag == StringTable.GetString(100396))
        {
            EditSetting(StringTable.GetString(100396), _manufacturer, StringTables.PrimaryNames, value => UpdateValue(ref _manufacturer, value, e.Position));
        }
        else if (tag == StringTable.GetString(100385))
        {
            EditTextSetting(StringTable.GetString(100385), _modelName, value => UpdateValue(ref _modelName, value, e.Position));
        }
        else if (tag == StringTable.GetString(100458))
        {
            EditSetting(StringTable.GetString(100458), _engineYear, GetYears(), value => UpdateValue(ref _engineYear, value, e.Position));
        }
        else if (tag == StringTable.GetString(100531))
        {
            EditSetting(StringTable.GetString(102053), _fuelType, StringTables.SecondaryNames, value => UpdateValue(ref _fuelType, value, e.Position));
        }
        else if (tag == StringTable.GetString(102259))
        {
            EditSetting(StringTable.GetString(101646), _transmission, StringTables.TertiaryNames, value => UpdateValue(ref _transmission, value, e.Position));
        }
        else if (tag == StringTable.GetString(102292))
        {
            EditSetting(StringTable.GetString(101692), _drivetrain, StringTables.QuaternaryNames, value => UpdateValue(ref _drivetrain, value, e.Position));
        }
        else if (tag == StringTable.GetString(101914))
        {
            EditSetting(StringTable.GetString(101914), _region, StringTables.QuinaryNames, value => UpdateValue(ref _region, value, e.Position));
        }
        else if (tag == StringTable.GetString(102078))
        {
            EditNumberSetting(StringTable.GetString(101736), _engineNumber, value => UpdateValue(ref _engineNumber, value, e.Position));
        }
        else
        {
            // SingleOrDefault throws InvalidOperationException if two supported ECUs share a name.
            ListEntry selectableEcu = _selectableEcus.SingleOrDefault(x => x.Definition.Name == tag);
            if (selectableEcu != null)
            {
                EcuInfo2 definition = selectableEcu.Definition;
                // Only a selected, locked ECU with no dump opens the flash page in update mode;
                // taps on other ECU rows do nothing.
                if (selectableEcu.IsSelected && selectableEcu.IsLocked && selectableEcu.Contents == null)
                {
                    FlashPage page = new FlashPage() { TargetEcu = definition.TargetEcuType, IsUpdateMode = true };
                    NavigationController.PushViewController(page, true);
                }
            }
        }
    }

    /// <summary>
    /// Stops with a message if any ECU's name entry is still null, since BuildVehicleInfo would
    /// otherwise send a null calibration ID.
    /// </summary>
    void OnSaveClicked(object sender, EventArgs e)
    {
        if (SettingsManager.Instance.ItemNames.Any(x => x.Value == null))
        {
            ShowMessage(StringTable.GetString(101827));
            return;
        }

        if (ProductCode != null)
        {
            // The tasks are not awaited; SendVehicleAsync and SaveVehicleAsync handle and report
            // their own errors.
            TaskExtensions.Forget(SendVehicleAsync(-1));
            return;
        }

        TaskExtensions.Forget(SaveVehicleAsync());
    }

    /// <summary>
    /// The ref parameter lets one routine write whichever field the dialog edits, then copy the
    /// value into the row at the same position and redraw only that row before re-checking the
    /// button.
    /// </summary>
    void UpdateValue(ref string field, string value, int position)
    {
        field = value;
        QuickListNameValue item = (QuickListNameValue)_items[position];
        item.Value = field;
        ListViewExtensions.RefreshListItem(_listView, position);
        EnableFields();
    }

    void EditSetting(string item, string valuePrintable, string[] values, Action<string> action)
    {
        // IndexOf gives -1 when the current value is null or not in the list, and Android then
        // shows no item as checked.
        int currentIndex = Array.IndexOf(values, valuePrintable);

        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(item)
            .SetSingleChoiceItems(values, currentIndex, delegate (object _, DialogClickEventArgs eventArgs)
            {
                ((AlertDialog)_).Dismiss();
                action(values[eventArgs.Which]);
            })
            .SetNegativeButton(StringTable.GetString(101460), delegate
            {

            });

        builder.Create().Show();
    }

    void EditTextSetting(string item, string value, Action<string> action)
    {
        // The text and number editors differ only in the Android input type passed to the shared
        // dialog builder.
        EditSetting(item, value, InputTypes.ClassText, action);
    }

    void EditNumberSetting(string item, string value, Action<string> action)
    {
        EditSetting(item, value, InputTypes.ClassNumber, action);
    }

    void EditSetting(string item, string value, InputTypes inputType, Action<string> action)
    {
        var editText = new EditText(Activity)
        {
            Text = value ?? string.Empty,
            InputType = inputType
        };

        var builder = new AlertDialog.Builder(Activity);

        builder.SetTitle(item)
            .SetView(editText)
            .SetPositiveButton(StringTable.GetString(101567), delegate {
                // The raw text is passed on even if empty or blank; EnableFields then treats such
                // a value as missing.
                action(editText.Text);
            })
            .SetNegativeButton(StringTable.GetString(101569), delegate
            {

            });

        var dialg = builder.Create();
        // Asks for the soft keyboard to show when the dialog opens; RequestFocus after Show puts
        // the cursor in the field.
        dialg.Window.SetSoftInputMode(SoftInput.StateVisible);
        dialg.Show();
        editText.RequestFocus();
    }

    /// <summary>
    /// Newest year first, down to 2000: the count is current year minus 2000 plus 1, so it always
    /// has at least one entry while the clock reads 2000 or later.
    /// </summary>
    string[] GetYears()
    {
        int endYear = DateTime.Now.Year;
        int startYear = 2000;
        int years = (endYear - startYear) + 1;
        return Enumerable.Range(startYear, years).Reverse().Select(x => x.ToString()).ToArray();
    }

    /// <summary>
    /// Starts enabled and clears it on any blocker: already saved, missing make or model, a missing
    /// engine detail when _anySelected, or a selected, locked ECU with no dump.
    /// </summary>
    void EnableFields()
    {
        bool enabled = true;

        if (_saved)
        {
            enabled = false;
        }

        if (EnableIfNoFieldsPopulated(_manufacturer, _modelName))
        {
            enabled = false;
        }

        if (_anySelected)
        {
            if (EnableIfNoFieldsPopulated(_engineYear, _fuelType, _transmission, _drivetrain, _region, _engineNumber))
            {
                enabled = false;
            }
        }

        foreach (var selectableEcu in _selectableEcus)
        {
            if (selectableEcu.IsSelected && selectableEcu.IsLocked && selectableEcu.Contents == null)
            {
                enabled = false;
            }
        }

        _readWriteClusterButton.Enabled = enabled;
    }

    /// <summary>
    /// Returns true when any given value is null, empty or whitespace, which callers treat as "not
    /// ready".
    /// </summary>
    bool EnableIfNoFieldsPopulated(params string[] values)
    {
        if (values.Any(x => string.IsNullOrWhiteSpace(x)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// ECUs without a calibration ID keep their current Contents, which starts as null.
    /// </summary>
    void LoadRomDumps()
    {
        foreach (var selectableEcu in _selectableEcus)
        {
            EcuInfo2 definition = selectableEcu.Definition;
            string calId = SettingsManager.Instance.ItemNames[definition];
            if (calId != null)
            {
                selectableEcu.Contents = LogFiles.FindRomDumpFile(SettingsManager.Instance.ReadValue, calId);
            }
        }
    }

    /// <summary>
    /// Adds the vehicle first, then submits one record per ECU that has a dump, in list order; a
    /// failure stops the remaining uploads and goes to the catch block. The back button is blocked
    /// until the HUD is hidden at the end.
    /// </summary>
    async Task SaveVehicleAsync()
    {
        IsBackBlocked = true;

        try
        {
            var client = new ApiClient3 { Token = SettingsManager.Instance.Settings.Account.AccessToken };
            int tunerId = SettingsManager.Instance.Settings.Tuner.Id;
            ShowLoadingWithMessage(StringTable.GetString(108140));
            // BuildVehicleInfo runs inside the try block, so a non-numeric year or engine number
            // throws FormatException, which is reported through the generic branch.
            VehicleInfo info = BuildVehicleInfo();

            await client.AddVehicleAsync(tunerId, info, default);

            foreach (var selectableEcu in _selectableEcus)
            {
                if (selectableEcu.Contents == null)
                {
                    continue;
                }

                EcuInfo2 definition = selectableEcu.Definition;
                string calId = SettingsManager.Instance.ItemNames[definition];
                ShowLoadingWithMessage(StringTable.GetString(108264) + calId + StringTable.GetString(107801));
                string ecuType = definition.TargetEcuType.ToString().ToUpper();

                await client.SubmitRecordAsync(tunerId, info.Vin, calId, ecuType, selectableEcu.Contents.Label, default);
            }

            MarkSaved();
            ShowSavedAlert();
        }
        catch (Exception ex)
        {
            if (ex is WebException)
            {
                ShowMessage(StringTable.GetString(107797));
            }
            else if (ex is ApiServerException)
            {
                // The passcode callback re-runs the whole save, including AddVehicleAsync, on
                // success.
                PasscodeFlow.PushPasscodeScreen(this, OnPasscodeResult);
            }
            else if (ex is ApiException)
            {
                ShowMessage(ex.Message);
            }
            else
            {
                ShowMessage(StringTable.GetString(107850));
                Diagnostics2.ReportException(ex);
            }

            Trace.TraceError(StringTable.GetString(108004) + ex.Message);
        }

        HideHud();
        IsBackBlocked = false;
    }

    /// <summary>
    /// A tunerId of -1 means "look up the product code first". If the code belongs to a different
    /// tuner than the current one, the user is asked and ConfirmSendToTuner calls back with that
    /// tuner's ID; with an explicit ID the tuner is loaded into settings before the update. If no
    /// tuner is set yet, the code's tuner is adopted without asking.
    /// </summary>
    async Task SendVehicleAsync(int tunerId = -1)
    {
        IsBackBlocked = true;

        try
        {
            var client = new ApiClient3 { Token = SettingsManager.Instance.Settings.Account.AccessToken };
            int currentTunerId = SettingsManager.Instance.Settings.Tuner.Id;
            ShowLoadingWithMessage(StringTable.GetString(107775));
            VehicleInfo info = BuildVehicleInfo();

            if (tunerId != -1)
            {
                await LoadTunerAsync(client, tunerId);
                await client.UpdateVehicleInfoAsync(ProductCode, info, default);
                MarkSaved();
                ShowUpdatedAlert();
            }
            else
            {
                var code = await client.FetchVehicleInfoAsync(ProductCode, default);

                if (currentTunerId != -1 && currentTunerId != code.TunerId)
                {
                    // The method then returns normally, so the HUD is hidden and back re-enabled
                    // while the confirmation dialog is shown; nothing is marked saved on this
                    // path.
                    ConfirmSendToTuner(code.TunerId, code.CompanyName);
                }
                else
                {
                    if (currentTunerId == -1)
                    {
                        await LoadTunerAsync(client, code.TunerId);
                    }

                    await client.UpdateVehicleInfoAsync(ProductCode, info, default);
                    MarkSaved();
                    ShowUpdatedAlert();
                }
            }
        }
        catch (Exception ex)
        {
            if (ex is WebException)
            {
                ShowMessage(StringTable.GetString(109335));
            }
            else if (ex is ApiServerException)
            {
                PasscodeFlow.PushPasscodeScreen(this, delegate (bool confirmed)
                {
                    if (confirmed)
                    {
                        // The retry keeps the same tunerId, so a retry after confirmation sends to
                        // the tuner chosen there.
                        TaskExtensions.Forget(SendVehicleAsync(tunerId));
                    }
                });
            }
            else if (ex is ProductCodeChecksumFailedException || ex is ProductCodeNotFoundException)
            {
                ShowMessage(StringTable.GetString(109388));
            }
            else if (ex is MissingUnlockedFlashFilesException)
            {
                string tunerName = SettingsManager.Instance.Settings.Tuner.Name;
                ShowAlert(StringTable.GetString(109409), StringTable.GetString(109448) + tunerName + StringTable.GetString(109110));
            }
            else if (ex is ApiException)
            {
                ShowMessage(ex.Message);
            }
            else
            {
                ShowMessage(StringTable.GetString(109209));
                Diagnostics2.ReportException(ex);
            }

            Trace.TraceError(StringTable.GetString(109244) + ex.Message);
        }

        HideHud();
        IsBackBlocked = false;
    }

    async Task LoadTunerAsync(ApiClient3 client, int tunerId)
    {
        Tuner[] tuners = await client.GetTunersAsync(default);
        // SingleOrDefault throws if the list has duplicate IDs. If the tuner is missing, the
        // generic exception below is reported through the fallback message and Diagnostics2.
        Tuner tuner = tuners.SingleOrDefault(t => t.Id == tunerId);

        if (tuner == null)
        {
            throw new Exception(string.Format(StringTable.GetString(108921), tunerId));
        }

        SettingsManager.Instance.UpdateTunerInfo(tuner);
    }

    /// <summary>
    /// Year and engine displacement stay null when unset; ECUs are listed in the same order as
    /// _selectableEcus, selected or not.
    /// </summary>
    VehicleInfo BuildVehicleInfo()
    {
        return new VehicleInfo
        {
            Vin = SettingsManager.Instance.ReadValue,
            Make = _manufacturer,
            Model = _modelName,
            Year = _engineYear != null ? int.Parse(_engineYear) : (int?)null,
            FuelType = _fuelType,
            Transmission = _transmission,
            WheelDrive = _drivetrain,
            Region = _region,
            EngineDisplacement = _engineNumber != null ? int.Parse(_engineNumber) : (int?)null,
            Ecus = _selectableEcus.Select(e => ToEcuInfo(e)).ToArray()
        };
    }

    /// <summary>
    /// The type string is the enum name in upper case; when ItemData has no entry, TryGetValue
    /// leaves the serial number null.
    /// </summary>
    EcuInfo ToEcuInfo(ListEntry selectableEcu)
    {
        EcuInfo2 definition = selectableEcu.Definition;
        string type = definition.TargetEcuType.ToString().ToUpper();
        string calId = SettingsManager.Instance.ItemNames[definition];
        SettingsManager.Instance.ItemData.TryGetValue(definition, out string serialNumber);

        return new EcuInfo()
        {
            Type = type,
            CalId = calId,
            SerialNumber = serialNumber,
            RomDumpRequired = selectableEcu.IsSelected,
            CanDumpRom = selectableEcu.Contents != null
        };
    }

    void ShowSavedAlert()
    {
        string title = StringTable.GetString(127821);
        string message = StringTable.GetString(127871);
        ShowAlert(title, message);
    }

    void ShowUpdatedAlert()
    {
        string title = StringTable.GetString(127937);
        string message = StringTable.GetString(127497);
        ShowAlert(title, message);
    }

    /// <summary>
    /// Builds the prompt from the code's company name and the current tuner's name. Confirming
    /// restarts the send with the code's tuner ID; cancelling leaves the screen editable.
    /// </summary>
    void ConfirmSendToTuner(int tunerId, string companyName)
    {
        string tunerName = SettingsManager.Instance.Settings.Tuner.Name;
        string title = StringTable.GetString(127722);
        string message = StringTable.GetString(127277) + companyName + StringTable.GetString(127362) + tunerName + StringTable.GetString(127454) + companyName + StringTable.GetString(127474);

        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(title).SetMessage(message).SetPositiveButton(
            StringTable.GetString(126978),
            delegate (object _, DialogClickEventArgs e)
            {
                TaskExtensions.Forget(SendVehicleAsync(tunerId));
            })
            .SetNegativeButton(
                StringTable.GetString(127056),
                delegate (object _, DialogClickEventArgs e)
                {

                }
            );

        builder.Create().Show();
    }

    /// <summary>
    /// Disables the button through EnableFields straight away, so a second tap cannot start another
    /// upload.
    /// </summary>
    void MarkSaved()
    {
        _saved = true;
        EnableFields();
    }

    /// <summary>
    /// Only the save path uses this callback; the send path handles its passcode retry inline.
    /// </summary>
    void OnPasscodeResult(bool confirmed)
    {
        if (confirmed)
        {
            TaskExtensions.Forget(SaveVehicleAsync());
        }
    }
}
