using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using DrareTo;

/// <summary>
/// Settings page for one text gauge: choosing its logged value, editing its title and opening its
/// colours, with a live preview of the result.
/// </summary>
internal class ParameterDetailViewController : SettingsPageBase
{
    #region Properties

    public TextDigInstrument Model { get; set; }

    #endregion

    #region Fields

    /// <summary>
    /// Quicklist items for the editor
    /// </summary>
    QuickListItem[] listItems;

    /// <summary>
    /// Preview widget
    /// </summary>
    DashboardTextWidgetView previewWidget;

    /// <summary>
    /// Available parameters
    /// </summary>
    ParamBlock[] paramGroups;

    /// <summary>
    /// Currently selected parameter
    /// </summary>
    LogParam selectedParam;

    /// <summary>
    /// Selected parameter in the user's units
    /// </summary>
    LogParam convertedParam;

    #endregion

    #region Overrides

    /// <summary>
    /// Order matters: the preview widget must exist before UpdatePreview runs, and the parameter
    /// must be found before it is converted to the user's units.
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Create preview widget
        previewWidget = new DashboardTextWidgetView(Activity) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };

        // Add to the container
        ButtonContainer.AddView(previewWidget);

        // Get parameters
        paramGroups = SettingsManager.Instance.GetEcuLogSelections();

        // Find the selected parameter
        selectedParam = LogParamHelpers.FindParamInGroups(paramGroups, Model.ParamRef);

        // Convert to the user's units
        convertedParam = LogParamHelpers.ConvertParam(selectedParam, SettingsManager.Instance.Settings.Units);

        // Fill the list
        SetupList();

        // Update preview
        UpdatePreview();

        // Hook up row presses
        ((AdapterView)ItemList).ItemClick += OnItemClick;
    }

    #endregion

    #region Event handlers

    private void SetupList()
    {
        // List of items available for the list
        listItems = new QuickListItem[]
        {
            new QuickListSpacer(),
            new QuickListNameValue(StringTable.GetString(129151), Model.ParamRef?.Name ?? StringTable.GetString(129086), StringTable.GetString(129151)),
            new QuickListHeader(StringTable.GetString(129181)),
            new QuickListNameValue(StringTable.GetString(129245), Model.Title ?? StringTable.GetString(129094), StringTable.GetString(129245)),
            new QuickListText(StringTable.GetString(129239), StringTable.GetString(129231)),
        };

        // Setup as a QuickListAdapter
        ItemList.Adapter = new QuickListAdapter(Activity, listItems);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Process row clicks
        var tag = (string)listItems[e.Position].Tag;

        // Rows are told apart by their string Tag, so these lookups have to match the tags given
        // to the rows in SetupList.
        if (tag == StringTable.GetString(129151))
        {
            // Push the picker
            var viewController = new ParamChangeHandler { owner = this, editor = new ParamPickerFragment { Filter = ParamPickerFragment.ParamFilter.Digital } };

            // Preselect only when the current reference resolved; otherwise the picker opens with
            // nothing chosen.
            if (selectedParam != null)
            {
                viewController.editor.SelectedParam = new ParamReference(selectedParam);
            }
            viewController.editor.ParamSelected += viewController.OnParamChanged;
            NavigationController.PushViewController(viewController.editor, true);
        }
        else if (tag == StringTable.GetString(129245))
        {
            // Pop an input box
            this.ShowTextInputDialog(StringTable.GetString(130955),
                Model.Title,
                t => { Model.Title = t; Refresh(); });
        }
        else if (tag == StringTable.GetString(130968))
        {
            // The colour screen gets the page scheme as its defaults and the model's own colour
            // settings to edit.
            var vc = new TitleColorSettingsController { DefaultColors = Scheme, CustomColors = Model.Colors };
            NavigationController.PushViewController(vc, true);
        }
    }

    /// <summary>
    /// Both are rebuilt, so a changed title reaches the preview label and the list row.
    /// </summary>
    private void Refresh()
    {
        // Update the editor and preview widget
        UpdatePreview();
        SetupList();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// With no resolved parameter, the value label falls back to a fixed placeholder string instead
    /// of a formatted sample value.
    /// </summary>
    private void UpdatePreview()
    {
        // Set widget colours
        DashboardColors2.ApplySecondaryTextWidgetColors(previewWidget,
            Model.Colors,
            Scheme,
            CurrentTheme);

        // Set the label
        previewWidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(Model, convertedParam);

        // Default range
        var sformat = LogParamHelpers.GetDefaultRange(convertedParam);

        // Update the widget
        previewWidget.ValueLabel.Text = convertedParam != null ? convertedParam.GetDisplayString(sformat.Nominal) : StringTable.GetString(131062);
    }

    #endregion

    #region Parameter Picker Events
    /// <summary>
    /// Holds the page and the picker together so the picker's event can write the chosen reference
    /// back to the page's model.
    /// </summary>
    private sealed class ParamChangeHandler
    {
        public ParamPickerFragment editor;
        public ParameterDetailViewController owner;

        public ParamChangeHandler()
        {
        }

        internal void OnParamChanged(object sender, ParamReference e)
        {
            // Reads the picker's current selection rather than the event argument.
            owner.Model.ParamRef = editor.SelectedParam;
        }
    }

    #endregion
}
