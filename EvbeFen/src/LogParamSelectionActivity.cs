/*
 * Lets the user choose which log parameters to record, drawn from the ECUs they have selected.
 * Init loads the saved ECU and parameter selection from SettingsManager and keeps a snapshot of
 * it. ViewDidLoad builds one list of choices across those ECUs, sorted by name, and checks the
 * rows already selected. ReadCheckedItems copies the list's check marks back into selectedParams
 * when view state is saved, when the ECU set changes and when back is pressed. On back, any
 * difference from the snapshot is saved and SelectionChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.App;
using EvbeFen.Logging;

class LogParamSelectionActivity:HudViewControllerBase
{
    private EcuInfo2[] selectedEcus;
    private List<LogParam> selectedParams;
    /// <summary>
    /// Holds the same array reference as selectedEcus after Init; the comparison still works
    /// because selectedEcus is only ever replaced, never changed in place.
    /// </summary>
    private EcuInfo2[] initialEcus;
    /// <summary>
    /// Copied with ToArray because selectedParams is edited in place; sharing the list would hide
    /// every change from BackPressed.
    /// </summary>
    private LogParam[] initialParams;
    private EcuInfo2[] availableEcus = default;
    /// <summary>
    /// Row i of the list shows choices[i], so BindList and ReadCheckedItems both rely on this
    /// order.
    /// </summary>
    private ParamChoice[] choices;
    /// <summary>
    /// Runs parallel to availableEcus and is non-null only while the ECU picker is open.
    /// </summary>
    private bool[] ecuChecks;
    private ListView paramListView;
    public event EventHandler SelectionChanged;
    protected override int LayoutId =>
Resource.Layout.param_choice;
    protected override int ToolbarId =>
Resource.Id.screen_toolbar;
    protected override int OptionsMenuId =>
Resource.Menu.param_choice_menu;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    private ListView ParamList { get => paramListView; set => paramListView = value; }

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(84154);
        availableEcus = SettingsManager.Instance.GetActiveEcus();
        LoadSelections();
        initialEcus = selectedEcus;
        initialParams = selectedParams.ToArray();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ParamList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        BuildChoices();
        BindList();
    }

    public override void SaveViewState()
    {
        base.SaveViewState();
        ReadCheckedItems();
    }

    public override bool PrepareOptionsMenu(IMenu menu)
    {
        var result = base.PrepareOptionsMenu(menu);
        // With one active ECU or none there is nothing to choose, so the menu item is hidden.
        menu.FindItem(Resource.Id.ParamChoiceEcus).SetVisible(availableEcus.Length > 1);
        return result;
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        var itemId =
item.ItemId;
        switch (itemId)
        {
            case Resource.Id.ParamChoiceClear:
                ShowResetOptions();
                break;

            case Resource.Id.ParamChoiceEcus:
                {
                    ShowEcuPicker();
                    break;
                }
        }

        return base.OptionsItemSelected(item);
    }

    public override bool BackPressed()
    {
        // Leaving with no checked parameter is refused; returning true consumes the back press.
        var hasChecked = ParamList.CheckedItemCount > 0;
        if (!(hasChecked))
        {
            ShowMessage(StringTable.GetString(84162));
            return true;
        }
        ReadCheckedItems();
        // SequenceEqual is order-sensitive. If ReadCheckedItems runs between unchecking and
        // rechecking A, then [A,B] becomes [B,A] and counts as a change.
        var changed = !selectedEcus.SequenceEqual(initialEcus) ||
                      !selectedParams.SequenceEqual(initialParams);
        if (changed)
        {
            SaveSelections();
            SelectionChanged?.Invoke(this, null);
        }
        return false;
    }

    private void LoadSelections()
    { SettingsManager.Instance.GetSelectionSources(out var ecus, out var blocks);
        selectedEcus = ecus.ToArray();
        // Parameters from all blocks are merged into one flat list, losing which ECU each came
        // from.
        selectedParams =
new List<LogParam>(blocks.SelectMany(y => y.Parameters));
    }

    private void BuildChoices()
    { var selections = SettingsManager.Instance.GetEcuLogSelections();
        var pairs = new List<Tuple<LogParam, EcuInfo2>>();
        for (var index = 0; index < selections.Length; index++)
        {
            var i = selections[index];
            var ecu = i.Header;
            // Only blocks of currently selected ECUs contribute rows.
            var flag = selectedEcus.Contains(ecu);
            if (flag)
            {
                var parameters = i.Parameters;
                for (var j = 0; j < parameters.Length; j++)
                {
                    var logParam = parameters[j];
                    pairs.Add(new Tuple<LogParam, EcuInfo2>(logParam, ecu));
                }
            }
        }
        // List.Sort is not stable, so parameters with equal names may appear in either order.
        pairs.Sort((x, y) => string.Compare(x.Item1.Name, y.Item1.Name, StringComparison.InvariantCulture));
        var choiceList = new List<ParamChoice>();
        foreach (var pair in pairs)
        {
            var param = pair.Item1;
            var ecuInfo = pair.Item2;
            choiceList.Add(new ParamChoice
            {
                Ecu = ecuInfo,
                Param = param
            });
        }
        choices = choiceList.ToArray();
    }

    private void BindList()
    {
ParamList.Adapter = new ParameterListAdapter(Activity, choices, Resource.Layout.param_choice_row);
        // Clears check marks left from the previous binding before reapplying them.
        ParamList.ClearChoices();
        var param = default(LogParam);
        for (var index = 0; index < choices.Length; index++)
        {
            param = choices[index].Param;
            // A selected parameter checks every row whose Param matches it, whichever ECU that row
            // belongs to.
            ParamList.SetItemChecked(index, selectedParams.Contains(param));
        }
    }

    private void ReadCheckedItems()
    { var param = default(LogParam);
        for (var index = 0; index < choices.Length; index++)
        {
            param = choices[index].Param;
            var flag = ParamList.IsItemChecked(index);
            if (flag)
            {
                var flag2 = !selectedParams.Contains(param);
                if (flag2)
                {
                    selectedParams.Add(param);
                }
            }
            else
            {
                var flag3 = selectedParams.Contains(param);
                if (flag3)
                {
                    selectedParams.Remove(param);
                }
            }
        }
    }

    private void ShowEcuPicker()
    { var options = availableEcus.Select(x => x.TargetEcuType.ToString() + (x.IsMarked ? StringTable.GetString(85589) : "")).ToArray();
        ecuChecks = availableEcus.Select(IsEcuSelected).ToArray();
        var builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(StringTable.GetString(85779)).SetMultiChoiceItems(options, ecuChecks,
            OnEcuCheckChanged).SetPositiveButton(StringTable.GetString(85842), OnEcuPickerConfirmed)
            .SetNegativeButton(StringTable.GetString(85867), OnEcuPickerCancelled);
        builder.Create().Show();
    }

    private void ShowResetOptions()
    { string[] options =
{
StringTable.GetString(85940),
StringTable.GetString(85997)
    };
        var builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(StringTable.GetString(85531)).SetItems(options, OnResetOptionSelected)
            .SetNegativeButton(StringTable.GetString(85542), (_, __) => { });
        builder.Create().Show();
    }

    private void OnEcuCheckChanged(object sender, DialogMultiChoiceClickEventArgs e)
    {
        // Records each toggle so the confirm handler can read the final state.
        ecuChecks[e.Which] = e.IsChecked;
    }

    private void OnEcuPickerConfirmed(object sender, DialogClickEventArgs e)
    {
        // Current check marks are read first, so they are not lost when the list is rebuilt.
        ReadCheckedItems();
        // Uses the index overload of Where, pairing each ECU with ecuChecks by position.
        selectedEcus = availableEcus.Where(IsEcuChecked).ToArray();
        BuildChoices();
        BindList();
        ecuChecks = null;
    }

    private void OnEcuPickerCancelled(object sender, DialogClickEventArgs e)
    { ecuChecks = null;
    }

    private void OnResetOptionSelected(object sender, DialogClickEventArgs e)
    { var which = e.Which;
        // Case 0 and case 1 match the order of the options shown by ShowResetOptions.
        switch (which)
        {
            case 0:
                {
                    ClearSelection();
                    break;
                }

            case 1:
                {
                    ResetProfile();
                    break;
                }
        }

        ((AlertDialog)sender).Dismiss();
    }

    /// <summary>
    /// Returns one block per ECU, each keeping only the parameters found in selectedParams.
    /// </summary>
    private ParamBlock[] BuildSelections()
    { var selections = SettingsManager.Instance.GetEcuLogSelections();
        var filtered = selections.Select(FilterBlock).ToArray();
        return filtered;
    }

    private void SaveSelections()
    { var blocks = BuildSelections();
        SettingsManager.Instance.ApplySelections(selectedEcus, blocks);
    }

    private void ClearSelection()
    { selectedParams.Clear();
        BuildChoices();
        BindList();
    }

    private void ResetProfile()
    { SettingsManager.Instance.DeleteProfile();
        LoadSelections();
        BuildChoices();
        BindList();
    }

    private bool IsEcuSelected(EcuInfo2 ecu)
    { return selectedEcus.Contains(ecu);
    }

    private bool IsEcuChecked(EcuInfo2 ecu, int index)
    { return ecuChecks[index];
    }

    private ParamBlock FilterBlock(ParamBlock block)
    { return new ParamBlock(block.Header,
            block.Parameters.Where(IsParamSelected).ToArray());
    }

    private bool IsParamSelected(LogParam param)
    { return selectedParams.Contains(param);
    }
}
