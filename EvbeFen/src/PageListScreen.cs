/*
 * Shows a screen of device commands taken from the current session, provided that session is a
 * DeviceConfigurator. Init reads the session and sets the title. ViewDidLoad, which relies on the
 * Configurator that Init set, then either builds the list or shows an empty-state text instead.
 * The list holds a refresh button, a header, a send-all button and one button per command name.
 * Each button handler shows a loading state, awaits the configurator, and then shows success, or
 * shows an error and traces the exception message.
 */
using System.Collections.Generic;
using EvbeFen.Android;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class PageListScreen : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind (Resource.Id.item_list)]
    private ListView ModificationsList { get; set; }
    [Bind (Resource.Id.empty_text_view_2)]
    private TextView EmptyModificationsText { get; set; }

    private DeviceConfigurator Configurator { get; set; }
    /// <summary>
    /// Starts empty rather than null, so reading Length is safe before ViewDidLoad fills it.
    /// </summary>
    private string[] ModificationDescs={};

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(106843);
        // A direct cast, so a session of any other type throws here, while a null session stays
        // null and leads to the empty-state branch.
        Configurator = (DeviceConfigurator)SettingsManager.Instance.CurrentSession;
    }
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ModificationsList, ViewFlags.PadTop | ViewFlags.PadBottom | ViewFlags.Selectable);
        if (Configurator != null)
        {
            ModificationDescs = Configurator.GetCommandNames();
            SetModificationList();
        }
        else
        {
            ModificationsList.Visibility = Android.Views.ViewStates.Gone;
            EmptyModificationsText.Visibility = Android.Views.ViewStates.Visible;
            EmptyModificationsText.Text = StringTable.GetString(106553);
        }
    }
    private void SetModificationList()
    {
        List<QuickListItem> items = new List<QuickListItem>();
        items.Add(new QuickListTextButton(StringTable.GetString(106577), StringTable.GetString(106583), Refresh));
        items.Add(new QuickListHeader(StringTable.GetString(106573)));
        items.Add(new QuickListTextButton(StringTable.GetString(106529), StringTable.GetString(106583), LoadAll));
        for (int i = 0; i < ModificationDescs.Length; i++)
        {
            // Each lambda needs its own copy, because all of them would share the loop variable i
            // and see its final value. With three commands, every button would then call
            // LoadPage(3), which is out of range.
            int index = i;
            items.Add(new QuickListTextButton(ModificationDescs[i], StringTable.GetString(106583), () => LoadPage(index)));
        }
        // Rows appear in this order: refresh, header, send-all, then the commands in the order
        // GetCommandNames returns them. Command number k therefore sits at adapter position k + 3.
        ModificationsList.Adapter = new QuickListAdapter(Activity, items.ToArray());
    }
    /// <summary>
    /// The list button takes a parameterless callback, so these handlers are async void and nothing
    /// can await them. Every exception has to be caught inside the handler.
    /// </summary>
    private async void Refresh()
    {
        ShowLoading();
        try
        {
            await Configurator.ConfigureDeviceAsync();
            ShowSuccess(StringTable.GetString(113172));
        }
        catch (System.Exception exception)
        {
            ShowError(StringTable.GetString(113265));
            System.Diagnostics.Trace.TraceError(StringTable.GetString(113356) + exception.Message);
        }
    }
    private async void LoadAll()
    {
        ShowLoading();
        try
        {
            // Commands go out one at a time by index, each awaited before the next. The first
            // failure jumps to the catch, so the remaining commands are not sent and only the
            // error is shown.
            for (int i = 0; i < ModificationDescs.Length; i++)
            {
                await Configurator.SendCommandAsync(i);
            }
            ShowSuccess(StringTable.GetString(112968));
        }
        catch (System.Exception exception)
        {
            ShowError(StringTable.GetString(113141));
            System.Diagnostics.Trace.TraceError(StringTable.GetString(112663) + exception.Message);
        }
    }
    private async void LoadPage(int index)
    {
        ShowLoading();
        try
        {
            await Configurator.SendCommandAsync(index);
            ShowSuccess(StringTable.GetString(112750));
        }
        catch (System.Exception exception)
        {
            ShowError(StringTable.GetString(112790));
            // Puts the command's display name into the trace, looked up by the same index that was
            // sent.
            System.Diagnostics.Trace.TraceError(StringTable.GetString(112833) + ModificationDescs[index] + StringTable.GetString(114460) + exception.Message);
        }
    }
}
