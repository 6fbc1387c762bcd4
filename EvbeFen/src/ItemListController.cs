/*
 * Shows a list of thirteen named TRUE/FALSE values from the current session's calibration, and
 * lets a menu action reset the ECU and read them again. Init takes the session from the settings
 * manager. ViewWillAppear starts the read only when the screen is being pushed, so returning from
 * a child screen does not reload. The load fills the items field and installs an adapter, and
 * ViewDidLoad reuses that field. Reset awaits ResetEcuAsync and then starts the same load without
 * awaiting it.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

/// <summary>
/// Init casts the current session directly, so any other session type throws InvalidCastException
/// there.
/// </summary>
internal class ItemListController : HudViewControllerBase
  {protected override int LayoutId { get { return Resource.Layout.list_screen; } }protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }protected override int OptionsMenuId { get { return Resource.Menu.status_reset_menu; } }[Bind(Resource.Id.item_list)]ListView list { get; set; }QuickListItem[] items; TcmAdaptationService session { get; set; }public override void Init()
    {base.Init();Title = "Measurement Variables";session = (TcmAdaptationService)SettingsManager.Instance.CurrentSession;}public override void ViewDidLoad()
    {base.ViewDidLoad();InsetsExtensions.SetInsetsPadding(list, ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);if (items != null)
      {
        // Items are non-null only after a load has finished, so a rebuilt view shows the earlier
        // rows without another read.
        list.Adapter = new QuickListAdapter(Activity, items);
      }}public override void ViewWillAppear(bool animated)
    {base.ViewWillAppear(animated);if (IsMovingToParentViewController)
      {TaskExtensions.Forget(loadMeasureMentVariables());
      }}private async Task loadMeasureMentVariables(){try
      {ShowLoading();FlagSet mvs = await session.ReadCalibrationAsync();
        // Row order follows Flag1 to Flag13, and each flag is shown as the text "TRUE" or "FALSE"
        // with a null third argument.
        items = new QuickListItem[]{
                    new QuickListNameValue("Cam Control Pulse Width", mvs.Flag1 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Cam Control Step Active", mvs.Flag2 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan", mvs.Flag3 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Demand Load", mvs.Flag4 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Speed", mvs.Flag5 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Load", mvs.Flag6 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Max Allowed Load", mvs.Flag7 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Max Allowed Load Grad", mvs.Flag8 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Charged Air Cooler Fan Update", mvs.Flag9 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Cooling Fan Speed", mvs.Flag10 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Cooling Fan Load", mvs.Flag11 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Cooling Fan Max Allowed Load", mvs.Flag12 ? "TRUE" : "FALSE", null),
                    new QuickListNameValue("Cooling Fan Max Allowed Load Grad", mvs.Flag13 ? "TRUE" : "FALSE", null),
      };
          // A fresh adapter replaces the old one, so a reload after reset shows the new values.
          list.Adapter = new QuickListAdapter(Activity, items);
        // The loading indicator is hidden only on success; on a failure ShowError shows the
        // exception message instead.
        HideHud();}catch (Exception e)
      {ShowError(e.Message);}}public override bool OptionsItemSelected(IMenuItem menuItem)
    {if (menuItem.ItemId == Resource.Id.menu_reset)
      {TaskExtensions.Forget(confirmSettings());return true;
      }return base.OptionsItemSelected(menuItem);
    }async Task confirmSettings()
    {try
      {ShowLoading();await session.ResetEcuAsync();TaskExtensions.Forget(loadMeasureMentVariables());
      }catch (Exception e)
      {ShowError(e.Message);}    }

  }
