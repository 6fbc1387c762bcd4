/*
 * Shows the stored tuner's contact details on a screen and lets the user act on them. The nested
 * presenter builds the views, then UpdateLayout reads the tuner settings from
 * LoggingPreferencesManager and decides what is visible. The list appears only when a tuner is
 * stored. Tapping a row launches an outside activity, one button opens TunerChooserActivity, and
 * the other clears the stored tuner.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using DrareTo;

[Activity(Label = "Tuner")]
class SecondaryScreenActivity : PresenterActivity
{
  protected override System.Type PresenterType
  {
    get { return typeof(ToolbarViewModel); }
  }

  class ToolbarViewModel : ActivityHostBase<SecondaryScreenActivity>
  {
    /// <summary>
    /// Request code passed to TunerChooserActivity and matched again in OnActivityResult.
    /// </summary>
    const int RC_EDIT_TUNER_SETTINGS = 0;

    /// <summary>
    /// Backs the list adapter and is rebuilt on each UpdateLayout, so a click position indexes the
    /// rows currently shown.
    /// </summary>
    QuickListItem[] m_Items;
    ListView m_ListView;
    Button m_ClearButton;
    Button m_SaveButton;

    ListView  v_ListView   { get { return m_ListView;   } set { m_ListView   = value; } }
    Button    v_ClearButton{ get { return m_ClearButton;} set { m_ClearButton= value; } }
    Button    v_SaveButton { get { return m_SaveButton; } set { m_SaveButton = value; } }

    bool DataAvailable
    {
      // An Id of -1 means no tuner is stored.
      get { return LoggingPreferencesManager.Instance.Settings.Tuner.Id != -1; }
    }

#region View Model Implementation

    protected override void OnCreateWithState(Bundle savedInstanceState)
    {
      base.OnCreateWithState(savedInstanceState);

      Activity.SetContentView(Resource.Layout.activityTuner);

      Activity.SetActionBar(Activity.FindViewById<Android.Widget.Toolbar>(Resource.Id.toolBar));
      v_ListView = Activity.FindViewById<ListView>(Resource.Id.listView);

      v_ClearButton = Activity.FindViewById<Button>(Resource.Id.ClearButton);
      v_SaveButton = Activity.FindViewById<Button>(Resource.Id.SaveButton);

      // Runs after the views are looked up because it sets their visibility and adapter.
      UpdateLayout();

      v_ListView.ItemClick += OnQuickListItemClick;

      // Visible only when no tuner is stored; the chooser's result comes back through
      // OnActivityResult.
      v_ClearButton.Click += (obj, ev) =>
      {
        Activity.StartActivityOnce(typeof(TunerChooserActivity), RC_EDIT_TUNER_SETTINGS);
      };

      // Clears and saves the tuner settings, then refreshes so the list and buttons match the new
      // settings.
      v_SaveButton.Click += (obj, ev) =>
      {
        LoggingPreferencesManager.Instance.Settings.Tuner.Clear();
        LoggingPreferencesManager.Instance.Settings.Save();
        UpdateLayout();
      };
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      switch (requestCode)
      {
        case RC_EDIT_TUNER_SETTINGS:
          {
            // Only an Ok result refreshes the layout; a cancelled chooser leaves the screen as it
            // was.
            if (resultCode == Result.Ok)
            {
              UpdateLayout();
            }
          }
          break;
      }
    }

    void UpdateLayout()
    {
      var tuner = LoggingPreferencesManager.Instance.Settings.Tuner;

      if (!DataAvailable)
      {
        v_ListView.Visibility = ViewStates.Gone;
      }
      else
      {
        // Each row uses one resource string as both label and tag, and OnQuickListItemClick
        // compares the tag to choose an action.
        m_Items = new QuickListItem[]
        {
          new QuickListNameValue(ResourceText.GetString(872619), tuner.Name, ResourceText.GetString(872619)),
          new QuickListNameValue(ResourceText.GetString(872622), tuner.Email, ResourceText.GetString(872622)),
          new QuickListNameValue(ResourceText.GetString(872612), tuner.Phone, ResourceText.GetString(872612)),
          new QuickListNameValue(ResourceText.GetString(872602), tuner.Website, ResourceText.GetString(872602)),
        };

        v_ListView.Adapter = new QuickListAdapter(Activity, m_Items);
        v_ListView.Visibility = ViewStates.Visible;
      }
      
      // The two buttons are opposites, so exactly one of them is visible.
      v_ClearButton.Visibility = DataAvailable ? ViewStates.Gone : ViewStates.Visible;
      v_SaveButton.Visibility = DataAvailable ? ViewStates.Visible : ViewStates.Gone;
    }

    void OnQuickListItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
      // A row with a null tag does nothing.
      string tag = (string)m_Items[e.Position].Tag;

      if (tag == null)
        return;

      // A tag matching none of the three strings is ignored.
      if (tag == ResourceText.GetString(872622))      SendMail();
      else if (tag == ResourceText.GetString(872612)) Dial();
      else if (tag == ResourceText.GetString(872602)) OpenPage(LoggingPreferencesManager.Instance.Settings.Tuner.Website);
    }

    void OpenPage(string url)
    {
      var intent = new Intent(ResourceText.GetString(872475), Android.Net.Uri.Parse(url));
      TryStartActivity(intent);
    }

    void TryStartActivity(Intent intent)
    {
      // If no installed activity can handle the intent, nothing happens and no error is raised.
      if (intent.ResolveActivity(Activity.PackageManager) != null)
      {
        Activity.StartActivityOnce(intent);
      }
    }

    void SendMail()
    {
      var td = LoggingPreferencesManager.Instance.Settings.Tuner;
      // The URI has an empty scheme-specific part, and the extra holds a single-element array of
      // the name and email joined by resource strings.
      var intent = new Intent(ResourceText.GetString(872551), Android.Net.Uri.FromParts(ResourceText.GetString(872514), "", null));
      intent.PutExtra(ResourceText.GetString(872507), new string[] { td.Name + ResourceText.GetString(872484) + td.Email + ResourceText.GetString(872473) });
      TryStartActivity(intent);
    }

    void Dial()
    {
      var td = LoggingPreferencesManager.Instance.Settings.Tuner;
      // The tuner's phone number becomes the scheme-specific part of the URI.
      var intent = new Intent(ResourceText.GetString(872582), Android.Net.Uri.FromParts(ResourceText.GetString(872547), td.Phone, null));
      TryStartActivity(intent);
    }

#endregion View Model Implementation
  }
}
