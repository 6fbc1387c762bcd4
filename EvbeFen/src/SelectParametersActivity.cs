/*
 * Lets the user choose which log parameters, and from which ECUs, get recorded, and writes that
 * choice to LoggingPreferencesManager only when it differs from what was loaded. On a fresh start
 * the stored ECUs and parameters are loaded into static fields, and a copy is kept as the
 * baseline. Those static fields outlive a recreated activity and are cleared only when it
 * finishes. The list shows every parameter of the selected ECUs, sorted by name. Its checked rows
 * are folded back into selectedParams before any rebuild, save or destroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

[Activity(Label = "Select parameters")]
class SelectParametersActivity : PresenterActivity
{
    /// <summary>
    /// These are static so the in-progress selection survives recreation of the activity; OnDestroy
    /// clears them only when finishing.
    /// </summary>
    static EcuDefinition[] selectedEcus;
    static List<LogParam> selectedParams;
    /// <summary>
    /// These hold the baseline taken at the fresh start, which OnBackPressed compares against.
    /// originalEcus shares its array with selectedEcus, and selectedEcus is only ever replaced,
    /// never changed in place, so that array stays unchanged.
    /// </summary>
    static EcuDefinition[] originalEcus;
    static LogParam[] originalParams;

    EcuDefinition[] allEcus;
    LogEntry2[] allLogParamItems;
    /// <summary>
    /// These are the checkbox states while the ECU dialog is open, indexed like allEcus, and null
    /// otherwise.
    /// </summary>
    bool[] ecuSelections;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Nothing else is set up when the base class reports a redirected launch.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.paramselection);
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));

        allEcus = LoggingPreferencesManager.Instance.GetSelectedEcus();

        // Only a fresh start reads preferences; on recreation the static fields already hold the
        // selection captured in OnDestroy.
        if (IsFreshStart)
        {
            LoadSelections();
            originalEcus = selectedEcus;
            originalParams = selectedParams.ToArray();
        }

        // SetupDisplayItems reads selectedEcus, so it must follow loading, and the adapter then
        // checks rows from selectedParams.
        SetupDisplayItems();
        BuildAndAssignListAdapter();
    }

    protected override void OnDestroy()
    {
        // Finishing drops the static state so the next launch reloads it; otherwise the checked
        // rows are captured for the recreated activity.
        if (IsFinishing)
        {
            selectedEcus = null;
            selectedParams = null;
            originalEcus = null;
            originalParams = null;
        }
        else
        {
            UpdateSelectedParams();
        }

        base.OnDestroy();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.selectparameters, menu);
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnPrepareOptionsMenu(IMenu menu)
    {
        var b = base.OnPrepareOptionsMenu(menu);
        // The adapter choice is hidden when there is at most one ECU to choose from.
        menu.FindItem(Resource.Id.mQueryAdapter)
                .SetVisible(allEcus.Length > 1);
        return b;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        var itemId = item.ItemId;
        if (itemId == Resource.Id.mQueryAdapter)
        {
            ShowAdapterSelectionDialog();
        }
        else if (itemId == Resource.Id.mClearAll)
        {
            ShowClearDialog();
        }

        return base.OnOptionsItemSelected(item);
    }

    public override void OnBackPressed()
    {
        // Leaving with nothing checked is blocked: the message shows and the activity stays open.
        var count = FindViewById<ListView>(Resource.Id.lvParameters).CheckedItemCount;
        if (count == 0)
        {
            new AlertDialog.Builder(this)
                .SetMessage(Resource.String.selectoneparameter)
                .Create()
                .Show();
            return;
        }

        UpdateSelectedParams();

        // SequenceEqual is order-sensitive. Unchecking and rechecking a parameter moves it to the
        // end of selectedParams, so that counts as a change and triggers a save.
        if (!Enumerable.SequenceEqual(selectedEcus, originalEcus) ||
            !Enumerable.SequenceEqual(selectedParams, originalParams))
        {
            SaveSelections();
            SetResult(Result.Ok);
        }
        else
        {
            SetResult(Result.Canceled);
        }

        Finish();
    }

    private void LoadSelections()
    {
        LoggingPreferencesManager.Instance.GetSelectionState(out IEnumerable<EcuDefinition> ecus, out IEnumerable<LogMessage> groups);
        selectedEcus = ecus.ToArray();
        // Parameters from all groups are flattened into one list and later matched by Contains.
        selectedParams = new List<LogParam>(groups.SelectMany(c => c.Parameters));
    }

    private void SetupDisplayItems()
    {
        var paramsWithEcu = new List<Tuple<LogParam, EcuDefinition>>();

        foreach (var eachGroup in LoggingPreferencesManager.Instance.GetLogParamSelections())
        {
            // Groups for unselected ECUs are skipped, so their parameters are not shown and
            // UpdateSelectedParams never removes them from selectedParams.
            if (!selectedEcus.Contains(eachGroup.Header))
                continue;

            foreach (var eachParameter in eachGroup.Parameters)
                paramsWithEcu.Add(new Tuple<LogParam, EcuDefinition>(eachParameter, eachGroup.Header));
        }

        // Rows are sorted by parameter name with the invariant culture, so rows from different
        // ECUs interleave.
        paramsWithEcu.Sort((x, y) => string.Compare(x.Item1.Name, y.Item1.Name, StringComparison.InvariantCulture));

        var items = new List<LogEntry2>();
        foreach (var eachItem in paramsWithEcu)
        {
            items.Add(new LogEntry2
            {
                Source = eachItem.Item2,
                Parameter = eachItem.Item1,
            });
        }

        allLogParamItems = items.ToArray();
    }

    private void BuildAndAssignListAdapter()
    {
        var lv = FindViewById<ListView>(Resource.Id.lvParameters);
        lv.Adapter = new EcuListAdapter(this, 
            allLogParamItems, Resource.Layout.logparamselectionlayout);
        // Old checks are cleared because row indices of the new adapter need not match the old
        // rows.
        lv.ClearChoices();

        for (int i = 0; i < allLogParamItems.Length; i++)
        {
            var lp = allLogParamItems[i].Parameter;
            // Row i corresponds to allLogParamItems[i], which UpdateSelectedParams relies on when
            // reading checks back.
            lv.SetItemChecked(i, selectedParams.Contains(lp));
        }
    }

    private void ShowAdapterSelectionDialog()
    {
        var ecuOptions = allEcus
            .Select(c => $"{c.EcuType}{(c.IsLegacy ? " * " : string.Empty)}")
            .ToArray();

        ecuSelections = allEcus.Select(c => selectedEcus.Contains(c)).ToArray();

        new AlertDialog.Builder(this)
            .SetTitle(Resource.String.selectadapter)
            .SetMultiChoiceItems(ecuOptions, ecuSelections, (sender, args) =>
            {
                ecuSelections[args.Which] = args.IsChecked;
            })
            .SetPositiveButton(Resource.String.okbutton, (sender, args) => {

                // Current checks are captured before the list is rebuilt for the new ECUs;
                // otherwise edits since the last rebuild would be lost.
                UpdateSelectedParams();
                selectedEcus = allEcus
                    .Where((c, i) => ecuSelections[i]).ToArray();

                SetupDisplayItems();
                BuildAndAssignListAdapter();
                ecuSelections = null;
            })
            .SetNegativeButton(Resource.String.cancelbutton, (sender, args) => {
                ecuSelections = null;
            })
            .Create()
            .Show();
    }

    private void ShowClearDialog()
    {
        var options = new[] { ResourceText.GetString(845674), ResourceText.GetString(845657) };

        new AlertDialog.Builder(this)
            .SetTitle(ResourceText.GetString(845643))
            .SetItems(options, ListItemClicked)
            .SetNegativeButton(ResourceText.GetString(845627), (sender, args) => { })
            .Create()
            .Show();
    }

    private void ListItemClicked(object sender, Android.Content.DialogClickEventArgs e)
    {
        switch (e.Which)
        {
            // Option 0 clears and option 1 resets; any other index only dismisses.
            case 0:
                ClearSelection();
                break;
            case 1:
                ResetSelection();
                break;
        }

        ((AlertDialog)sender).Dismiss();
    }

    /// <summary>
    /// This syncs list checks into selectedParams without duplicates: checked parameters are
    /// appended if missing and unchecked ones removed. Only rows currently shown are touched.
    /// </summary>
    private void UpdateSelectedParams()
    {
        var lv = FindViewById<ListView>(Resource.Id.lvParameters);
        for (int i = 0; i < allLogParamItems.Length; i++)
        {
            var param = allLogParamItems[i].Parameter;
            if (lv.IsItemChecked(i))
            {
                if (!selectedParams.Contains(param))
                {
                    selectedParams.Add(param);
                }
            }
            else
            {
                if (selectedParams.Contains(param))
                {
                    selectedParams.Remove(param);
                }
            }
        }
    }

    private LogMessage[] GetFilteredSelections()
    {
        // This builds one LogMessage per stored group, each keeping only selected parameters.
        // Groups with none selected stay with an empty array, and groups are not limited to
        // selectedEcus.
        return LoggingPreferencesManager.Instance.GetLogParamSelections()
            .Select(c => new LogMessage(c.Header, c.Parameters.Where(p => selectedParams.Contains(p)).ToArray()))
            .ToArray();
    }

    private void SaveSelections()
    {
        var groups = GetFilteredSelections();
        LoggingPreferencesManager.Instance.SaveSelections(selectedEcus, groups);
    }

    private void ClearSelection()
    {
        // Only parameters are cleared; the ECU selection is kept.
        selectedParams.Clear();
        SetupDisplayItems();
        BuildAndAssignListAdapter();
    }

    private void ResetSelection()
    {
        // The stored file is deleted and the selection reloaded. The baseline is left alone, so
        // Back still compares against the state at launch.
        LoggingPreferencesManager.Instance.DeletePreferencesFile();
        LoadSelections();
        SetupDisplayItems();
        BuildAndAssignListAdapter();
    }
}
