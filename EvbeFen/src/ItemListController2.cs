/*
 * Lists the stored files that fit one ECU type and opens a flash or details page for the chosen
 * file. Once authentication succeeds for FileKind.Rom, LoadFiles finds the vehicle's ECU entry for
 * EcuType, asks the session for matching software versions, and fills the list. The items array is
 * shared by the adapter and the click handlers. EcuType must be set before the screen appears.
 */
using System.Linq;

using EvbeFen;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Util;

class ItemListController2 : AsyncLoadScreen
{
  /// <summary>
  /// Rebuilt on each LoadFiles. OnItemClick indexes it by adapter position, so it must hold the
  /// same entries in the same order as the adapter.
  /// </summary>
  QuickListItem[]
      items;
  

  AppState Programmer
  {
    get
    {
      // Throws InvalidCastException if the current session is not an AppState.
      return (AppState)
          SettingsManager.Instance.CurrentSession;
    }
  }


  EcuType ecuType;

  public EcuType EcuType
  {
    get
    {
      return
       ecuType;
    }
    set
    {
      ecuType = value;
    }
  }


  public override void ViewDidLoad()
  {
    base.
        ViewDidLoad();

    ResultList.
        ItemClick +=
            OnItemClick;
  }


  public override void ViewWillAppear(
      bool animated)
  {
    base.
        ViewWillAppear(animated);

    // Loads only when the screen is being pushed, not when it shows again after a page above it is
    // popped.
    if (IsMovingToParentViewController)
    {
      EnsureAuthenticatedThen(
          FileKind.Rom,
          LoadFiles);
    }
  }


  public override void RestoreViewState()
  {
    base.
        RestoreViewState();

    // LoadFiles runs here only when IsLoading3 is false.
    if (!
        IsLoading3)
    {
      LoadFiles();
    }
  }



  QuickListItem
      CreateItem(
          ValueEntry info)
  {
    string
        key;
    string
        value;

    // DescribeFile fills both outputs, which become the row's name and value text.
    LogFiles.
        DescribeFile(
            info,
            out
                key,
            out
                value);

    return
        new QuickListNameValueInfo(
            key,
            value,
            OnItemDetailsClick,
            info);
  }


  void
      OnItemDetailsClick(
          object sender,
          System.EventArgs args)
  {
    var item =
        (QuickListItem)
            sender;

    // Reads the ValueEntry that CreateItem passed in with the row.
    var info =
        (ValueEntry)
            item.
                Tag;

    // A highlighted entry opens its details page without the options menu.
    EvbeFenFileDetailsPage destination =
        new EvbeFenFileDetailsPage
        {
          FilePath =
                    info.Label,
          HideOptionsMenu =
                    info.Highlighted
        };

    NavigationController.
        PushViewController(
            destination,
            true);
  }


  void
      OnItemClick(
          object sender,
          Android.Widget.AdapterView.
              ItemClickEventArgs
                  args)
  {
    // A row tap flashes that entry's file to EcuType.
    var info =
        (ValueEntry)
            items[
                    args.Position].
                Tag;

    FlashPage destination =
        new FlashPage
        {
          TargetEcu =
                    EcuType,
          FirmwarePath =
                    info.Label
        };

    NavigationController.
        PushViewController(
            destination,
            true);
  }


  void
      LoadFiles()
  {
    string
        currentBinaryHash;

    // Single throws unless exactly one ECU entry on the current vehicle matches EcuType.
    var
        software =
            SettingsManager.Instance.
                CurrentVehicle.EcuInfos.
                Single(
                    MatchesEcuType);

    // If no name is stored for this entry, currentBinaryHash stays null and is passed on as null.
    SettingsManager.Instance.
        ItemNames
            .TryGetValue(
                software,
                out
                    currentBinaryHash);

    var
        softwareVersions =
            Programmer.GetSoftwareVersions(
                software,
                currentBinaryHash);

    ValueEntry[]
        softwareInfoList;
    bool
        currentSoftwareSelected =
            false;

    // With no matching versions the list is empty. The only question left is whether any file is
    // stored under the current hash, and that only picks the title text.
    if (softwareVersions.Length ==
        0)
    {
      softwareInfoList =
              new ValueEntry[0];
      var knownVersion =
          LogFiles.ListFilesInDirectory(
              currentBinaryHash,
              SettingsManager.
                  Instance.
                  ReadValue);

      if (knownVersion.
              Length !=
          0)
      {
        currentSoftwareSelected =
            true;
      }
    }
    else
    {
      softwareInfoList =
          LogFiles.ListFilesMatching(
              softwareVersions,
              SettingsManager.
                  Instance.
                  ReadValue);
    }

    items =
        softwareInfoList.
            Select(
                ToQuickListItem).
            ToArray();
    ResultList.Adapter =
      new QuickListAdapter(Activity,
       items);

    // A non-empty list clears the loading view. An empty one instead shows one of two messages,
    // picked by currentSoftwareSelected.
    if (softwareInfoList.
            Length !=
        0)
    {
      ResetLoadingView();
    }
    else
    {
      if (
          currentSoftwareSelected
              != false)
      {
        SetTitleText(StringTable.GetString(104437));
      }
      else
      {
        SetTitleText(StringTable.GetString(104158));
      }
    }
  }


  bool
      MatchesEcuType(
          EcuInfo2 s)
  {
    return
        s.
            TargetEcuType ==
                EcuType;
  }


  QuickListItem
      ToQuickListItem(
          ValueEntry
              info)
  {
    return
        CreateItem(
            info);
  }

    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ComputeOffset(int code)
    {
        // Only codes 83, 87, 88 and 91 map to a value. For example, 91 gives 6 and 90 gives -1.
        switch (code)
        {
            case 83: return -22;
            case 87: return -31;
            case 88: return -32;
            case 91: return 6;
            default: return -1;
        }
    }
}
