/*
 * Shows the details of one dashboard file as a single-row list and lets the user rename it, delete
 * it or share it. The path comes from the "DASHBOARD_TYPE" intent extra, and OnCreate loads the
 * file into dashboardFile once. A rename edits that object, saves it back to the same path and
 * rebuilds the list. A delete removes the directory, returns the FirstUser result and closes the
 * activity. The rename dialog stores its EditText in nameEditText, and the confirm handler reads
 * it from there.
 */
#pragma warning disable 1591

[global::Android.App.Activity (Label = "Dashboard")]
internal class DashboardFileDetailsActivity : global::PresenterActivity
{
	private global::Android.Widget.ListView dashboardList;
	private global::EvbeFen.Android.QuickListAdapter listAdapter;
	private string dashboardPath;
	private global::EvbeFen.XmlFiles.XmlDashboardFile dashboardFile;
	private global::Android.Widget.EditText nameEditText;

	private global::Android.Widget.ListView DashboardList {
		get { return dashboardList; }
		set { dashboardList = value; }
	}

	private string DashboardPath {
		get { return dashboardPath; }
		set { dashboardPath = value; }
	}

	protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) {
		base.OnCreate(savedInstanceState);
		// On a redirected launch this returns before the layout, path, file and list are set, so
		// those fields stay null.
		if (IsLaunchRedirected) {
			return;
		}
		this.SetContentView(Resource.Layout.list_activity);
		this.SetActionBar(this.FindViewById<global::Android.Widget.Toolbar> (Resource.Id.ActionBarToolbar));
		DashboardPath = Intent.GetStringExtra("DASHBOARD_TYPE");
		// The file is loaded only here, and later renames change this same instance rather than
		// reloading it.
		dashboardFile = DashboardFileStore.LoadDashboardFile(DashboardPath);
		DashboardList = this.FindViewById<global::Android.Widget.ListView> (Resource.Id.ListItems);
		DashboardList.ItemClick += OnItemClick;
		FillList();
	}

	public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu) {
		this.MenuInflater.Inflate(Resource.Menu.files, menu);
		return base.OnCreateOptionsMenu(menu);
	}

	public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item) {
		int itemId = item.ItemId;
		if (itemId == Resource.Id.MenuDeleteFiles) {
			ShowDeleteDialog();
		} else if (itemId == Resource.Id.MenuFlashFiles) {
			ShareDashboard();
		}
		// The base result is returned for every item, including the two handled above.
		return base.OnOptionsItemSelected(item);
	}

	private void FillList() {
		// The single row uses the same looked-up string as its label and as its tag, and
		// OnItemClick compares against that tag to recognise the row.
		global::EvbeFen.Android.QuickListItem[] items = new global::EvbeFen.Android.QuickListItem[] { new global::EvbeFen.Android.QuickListNameValue(ResourceText.GetString(865233), dashboardFile.Name, (object)ResourceText.GetString(865233)) };
		// A new adapter is built on each call, so calling this again after a rename shows the new
		// name.
		listAdapter = new global::EvbeFen.Android.QuickListAdapter(this, items);
		DashboardList.Adapter = listAdapter;
	}

	private void OnItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e) {
		// The tag is cast through object back to the string stored in FillList.
		string tag = (string)(object) listAdapter[e.Position].Tag;
		if (tag != null && tag == ResourceText.GetString(865233)) {
			ShowRenameDialog();
		}
	}

	private void ShowRenameDialog() {
		// A new EditText is made for each dialog and kept in a field so OnRenameConfirmed can read
		// what was typed.
		nameEditText = new global::Android.Widget.EditText(this);
		nameEditText.InputType = global::Android.Text.InputTypes.ClassText;
		nameEditText.Text = dashboardFile.Name;
		// Because the dialog is not cancelable, only its two buttons close it.
		global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder(this).SetTitle(ResourceText.GetString(865227)).SetCancelable(false).SetView(nameEditText).SetPositiveButton(ResourceText.GetString(865221), OnRenameConfirmed);
		string cancelText = ResourceText.GetString(865222);
		builder.SetNegativeButton(cancelText, (sender, args) => { }).Show();
	}

	private void OnRenameConfirmed(object sender, global::Android.Content.DialogClickEventArgs e) {
		dashboardFile.Name = nameEditText.Text;
		// The file is saved to the path it was loaded from, and the list is then rebuilt.
		DashboardFileStore.SaveDashboardFile(DashboardPath, dashboardFile);
		FillList();
	}

	private void ShowDeleteDialog() {
		global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder(this).SetMessage(ResourceText.GetString(865215)).SetPositiveButton(ResourceText.GetString(865197), OnDeleteConfirmed);
		string cancelText = ResourceText.GetString(865186);
		builder.SetNegativeButton(cancelText, (sender, args) => { }).Create().Show();
	}

	private void OnDeleteConfirmed(object sender, global::Android.Content.DialogClickEventArgs e) {
		DashboardFileStore.DeleteDirectory(DashboardPath);
		// The result is set before Finish so the launching activity gets it when this one closes.
		base.SetResult(global::Android.App.Result.FirstUser);
		this.Finish();
	}

	private void ShareDashboard() {
		FileShareHelper.ShareFile(this, DashboardPath);
	}
}
