/*
 * Shows the details of one dashboard file, whose path arrives as an intent extra, and lets the
 * user rename, delete, share, or apply or copy it. OnCreate loads the file and compares its
 * VehicleId with the current catalog profile name to decide whether the main button applies the
 * dashboard directly or first copies it for that profile. Both paths finish with result FirstUser
 * + 1 and the chosen path as an extra, while deletion finishes with FirstUser. The entries array
 * built by LoadDashboardInfo is shared with the item click handler, which matches rows by their
 * Tag.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Views;
using EvbeFen.XmlFiles;
using Android.Content;
using EvbeFen.Android;

[Activity(Label = "Dashboard details")]
internal class DashboardDetailsActivity : PresenterActivity
{
	private EditText _nameEdt;

	private string FilePath;
	private XmlDashboardFile DashboardFile;
	private bool ShowVehicleName;

	QuickListItem[] entries;

	protected override void OnCreate (Bundle savedInstanceState)
	{
			base.OnCreate(savedInstanceState);
			// Stops here when the base class reports the launch as redirected, before any layout
			// is set or the file is loaded.
			if (IsLaunchRedirected) return;
			SetContentView (Resource.Layout.ListOfProperties);

			FilePath = Intent.GetStringExtra (ResourceText.GetString(852460));
			DashboardFile = DashboardFileStore.LoadDashboardFile (FilePath);
			// True when the dashboard already belongs to the active profile, so it can be applied
			// as is; otherwise it must be copied with Save.
			ShowVehicleName = DashboardFile.VehicleId == LoggingPreferencesManager.Instance.Catalog.ProfileName;

			var downloadButton10 = FindViewById<Button> (Resource.Id.buttonOk);
			var backButton10 = FindViewById<TextView> (Resource.Id.backTV);
			
			SetActionBar (FindViewById<Android.Widget.Toolbar> (Resource.Id.mytoolbar));
			
			if (ShowVehicleName) {
				downloadButton10.Text = CommonHelper.GetLocalizedString ((int)LanguageStrings.Apply);
				downloadButton10.Click += delegate {
					ApplyDashboard();
				};
				// The back link is hidden only in apply mode.
				backButton10.Visibility = ViewStates.Gone;
			} else {
				downloadButton10.Text = CommonHelper.GetLocalizedString ((int)LanguageStrings.Save);
				downloadButton10.Click += delegate {
					CopyDashboard();
				};
				backButton10.Visibility = ViewStates.Visible;
			}

			LoadDashboardInfo ();

			ListView lv = FindViewById<ListView>(Resource.Id.listView2);
			lv.ItemClick += ListView_ItemClick;
	}

	public override bool OnCreateOptionsMenu (IMenu menu)
	{
			MenuInflater.Inflate(Resource.Menu.deleteoptionsmenu, menu);
			return base.OnCreateOptionsMenu(menu);
	}

	public override bool OnOptionsItemSelected(IMenuItem item)
	{
		int id = item.ItemId;
		if (id == Resource.Id.action_delete) {
			this.DeleteDashboard();
		} else if (id == Resource.Id.action_emailItem) {
			this.EmailFile();
		}
		return base.OnOptionsItemSelected (item);
	}

	void LoadDashboardInfo()
	{
		var detailsList = new List<QuickListItem> ();

		detailsList.Add (new QuickListNameValue (CommonHelper.GetLocalizedString ((int)LanguageStrings.Name), DashboardFile.Name, CommonHelper.GetLocalizedString ((int)LanguageStrings.Name)));

		// Kept in a field so ListView_ItemClick can index rows by position; rebuilt on every call,
		// so a rename replaces the whole adapter.
		this.entries = detailsList.ToArray ();

		// Get our adapter
		QuickListAdapter listAdapter = new QuickListAdapter(this, this.entries);

		ListView lv = FindViewById<ListView>(Resource.Id.listView2);
		lv.Adapter = listAdapter;
	}

	void ListView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		// Rows are identified by their Tag, here the localized Name string passed as the third
		// argument above; rows without a string Tag are ignored.
		var s = this.entries [e.Position].Tag as string;

		if (s != null && s.Equals (CommonHelper.GetLocalizedString ((int)LanguageStrings.Name))) {
			this.EditName ();

		}
	}

	void DeleteDashboard ()
	{
			var deleteMessage = CommonHelper.GetLocalizedString ((int)LanguageStrings.DoYouWishToDelete);
			new AlertDialog.Builder (this)
					.SetMessage (deleteMessage)
					.SetPositiveButton (CommonHelper.GetLocalizedString ((int)LanguageStrings.Yes), (s, e) => {
			 				DashboardFileStore.DeleteDirectory (FilePath);
							// FirstUser tells the caller the file was deleted, which is distinct
							// from FirstUser + 1, used by apply and copy.
							SetResult (Result.FirstUser);
							Finish ();
							})
					.SetNegativeButton (CommonHelper.GetLocalizedString ((int)LanguageStrings.No), delegate {})
					.Create ().Show ();
	}

	void EmailFile()
	{
		FileShareHelper.ShareFile (this, FilePath);
	}

	void EditName()
	{
		_nameEdt = new EditText(this) { InputType = Android.Text.InputTypes.ClassText, Text = DashboardFile.Name };
		new AlertDialog.Builder (this)
			.SetTitle (CommonHelper.GetLocalizedString((int)LanguageStrings.Name))
			.SetCancelable (false)
			.SetView (_nameEdt)
			.SetPositiveButton (CommonHelper.GetLocalizedString ((int)LanguageStrings.OK), (s, e) => {
				// The typed text is saved as is, even if empty, then the list reloads so the row
				// shows the new name; Cancel leaves the file untouched.
				DashboardFile.Name = _nameEdt.Text;
				DashboardFileStore.SaveDashboardFile (FilePath, DashboardFile);
				LoadDashboardInfo ();
			})
			.SetNegativeButton (CommonHelper.GetLocalizedString ((int)LanguageStrings.Cancel), delegate {})
			.Show ();
	}

	void ApplyDashboard()
	{
		var intent = new Intent ();
		intent.PutExtra (ResourceText.GetString(852467), FilePath);
		SetResult (Android.App.Result.FirstUser + 1, intent);
		Finish ();
	}

	void CopyDashboard()
	{
		// The caller receives the path of the new copy, not the original, under the same extra key
		// as ApplyDashboard.
		var fileName = DashboardFileStore.CopyDashboardForVehicle (FilePath, LoggingPreferencesManager.Instance.Catalog.ProfileName);
		var intent2 = new Intent ();
		intent2.PutExtra (ResourceText.GetString(852467), fileName);
		SetResult (Android.App.Result.FirstUser + 1, intent2);
		Finish ();
	}
}
