/*
 * Loads a log profile from LogFilePath and lists its name, then a header for each ECU type with
 * that type's parameters beneath it. When IncludeParams is set, parameters not found in the
 * current ECU log selections get a suffix and are shown in orange. Init must run before
 * ViewDidLoad, because it fills _logProfile. If loading fails, _logProfile stays null and
 * ViewDidLoad shows a message in place of the list. The delete menu item asks for confirmation,
 * then deletes the file and pops this page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;

class LogProfilePage : HudViewControllerBase
{
    /// <summary>
    /// Stays null when LogProfile.Load throws in Init, so every use after Init must check it first.
    /// </summary>
    private LogProfile _logProfile;
    private QuickListAdapter _viewModel;

    protected override int LayoutId => Resource.Layout.list_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    protected override int OptionsMenuId => Resource.Menu.delete_action;

    [Bind(Resource.Id.item_list)]
    private ListView ListView { get; set; }

    [Bind(Resource.Id.empty_text_view_2)]
    private TextView Message { get; set; }

    public string LogFilePath { get; set; }

    public bool OptionsMenuHidden { get; set; }

    public bool IncludeParams { get; set; }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(91673);

        try
        {
            // LogFilePath has to be set before Init runs. A load failure is only traced, not
            // rethrown, and leaves _logProfile null.
            _logProfile = LogProfile.Load(LogFilePath);
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringTable.GetString(91661) + ex.Message);
        }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
        // Exactly one of the list and the message stays visible, depending on whether the profile
        // loaded.
        if (_logProfile != null)
        {
            RefreshList();
            Message.Visibility = ViewStates.Invisible;
        }
        else
        {
            Message.Text = StringTable.GetString(91684);
            ListView.Visibility = ViewStates.Invisible;
        }
    }

    public override bool PrepareOptionsMenu(IMenu menu)
    {
        // Lets the caller suppress the delete menu by setting OptionsMenuHidden before the menu is
        // prepared.
        if (OptionsMenuHidden)
        {
            return false;
        }

        return true;
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            case Resource.Id.menu_delete:
                Delete();
                return true;

            default:
                return base.OptionsItemSelected(item);
        }
    }

    private void RefreshList()
    {
        var data = new List<QuickListItem>();
        // Each ECU type appears once here, however many parameters it has. The array is sorted
        // below, so header order does not depend on the order of ParamRefs.
        var ecus = _logProfile.ParamRefs.Select(p => p.EcuType).Distinct().ToArray();

        // The filter stays null unless IncludeParams is set; the check at the supported test
        // short-circuits, so ContainsParam is never called on null.
        ParamValidator filter = null;
        if (IncludeParams)
        {
            // Gathers the parameters of every ECU log selection into one flat array for the
            // membership check.
            var parameters = SettingsManager.Instance.GetEcuLogSelections()
                .SelectMany(p => p.Parameters)
                .ToArray();

            filter = new ParamValidator(parameters);
        }

        data.Add(new QuickListNameValue(StringTable.GetString(91805), _logProfile.Name, null));
        Array.Sort(ecus);

        foreach (var ecu in ecus)
        {
            var logParams = _logProfile.ParamRefs.Where(p => p.EcuType == ecu).OrderBy(p => p.Name).ToArray();
            data.Add(new QuickListHeader(ecu.ToString().ToUpperInvariant()));
            foreach (var param in logParams)
            {
                // For example, with IncludeParams false every parameter counts as supported, so
                // none gets the suffix or the orange colour.
                var supported = !IncludeParams || filter.ContainsParam(param);
                var name = param.ToString() +
                           (supported ? "" : StringTable.GetString(91784));
                var item = new QuickListText(name, null);
                if (!supported)
                {
                    item.Color = Color.Orange;
                }

                data.Add(item);
            }
        }

        // A new adapter replaces the old one on each call, so the list always reflects the current
        // profile and settings.
        _viewModel = new QuickListAdapter(Activity, data.ToArray());
        ListView.Adapter = _viewModel;
    }

    private void Delete()
    {
        var builder = new AlertDialog.Builder(Activity);
        builder.SetMessage(StringTable.GetString(91575))
            .SetPositiveButton(StringTable.GetString(91151), HandleDelete)
            .SetNegativeButton(StringTable.GetString(91195), delegate { })
            .Create()
            .Show();
    }

    private void HandleDelete(object sender, DialogClickEventArgs e)
    {
        LogFiles.DeleteFile(new ValueEntry(FileKind.LogProfile, LogFilePath, false));
        NavigationController.PopViewController(true);
    }
}
