/*
 * Lists the stored log profile files beneath a leading null entry and lets the user choose which
 * path SettingsManager keeps as the current profile. LoadProfiles builds the Profiles array and
 * the adapter rows in the same order. Tapping the current entry raises Cleared. Choosing another
 * entry stores it and raises ProfileChanged, first asking for confirmation if its parameters fail
 * validation.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class ProfileListViewController : AsyncLoadScreen
{
	public event EventHandler<string> ProfileChanged;
	public event EventHandler Cleared;

	ValueEntry[] Profiles = new ValueEntry[0];

	QuickListItem CreateTextItem(ValueEntry profile)
	{
		// For the null entry this is true when no profile path is set, so the no-profile row is
		// shown bold.
		var isCurrent = profile?.Label == SettingsManager.Instance.GetProfilePath();

		if (profile != null)
		{
			string title_, subTitle_;
			LogFiles.DescribeFile(profile, out title_, out subTitle_);
			var item = new QuickListTextInfo(title_, ProfileItem_Click, profile);

			if (isCurrent)
			{
				item.Typeface = Typeface.DefaultBold;
				item.Color = ThemeResolver.ResolveColor(Activity.Theme, Android.Resource.Attribute.ColorPrimary);
			}

			return item;
		}

		// Only the null entry reaches here, and its row carries a null tag.
		var currentItem = new QuickListText(StringTable.GetString(103930), profile);

		if (isCurrent)
		{
			currentItem.Typeface = Typeface.DefaultBold;
			currentItem.Color = ThemeResolver.ResolveColor(Activity.Theme, Android.Resource.Attribute.ColorPrimary);
		}

		return currentItem;
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(103798);
	}
	
	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		ResultList.ItemClick += ListViewProfiles_ItemClick;
	}
	
	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);
		
		// Reloads only when the screen reappears without being freshly pushed, and only after
		// authentication for log profiles.
		if (IsMovingToParentViewController == false)
			EnsureAuthenticatedThen(FileKind.LogProfile, LoadProfiles);
	}

	public override void RestoreViewState()
	{
		base.RestoreViewState();
		
		if (!IsLoading3)
		{
			LoadProfiles();
		}
	}

	void LoadProfiles()
	{
		// Index 0 is null, standing for no profile, and each row position matches an index in
		// Profiles.
		Profiles = LogFiles.ListFiles(FileKind.LogProfile).Prepend(null).ToArray();

		var items = Profiles.Select(CreateTextItem).ToArray();
		ResultList.Adapter = new QuickListAdapter(Activity, items);
	}
	
	void ListViewProfiles_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		var path = Profiles[e.Position]?.Label;

		// This check comes before the null check, so when no profile is set, tapping the null row
		// raises Cleared instead of storing null.
		if (path == SettingsManager.Instance.GetProfilePath())
		{
			Cleared?.Invoke(this, null);
			return;
		}

		if (path == null)
		{
			LogProfileFile(null);
			return;
		}

		var builtinParams = SettingsManager.Instance.GetEcuLogSelections()
			.SelectMany(x => x.Parameters)
			.ToArray();
		var validator = new ParamValidator(builtinParams);
		if (validator.ValidateFile(path))
		{
			LogProfileFile(path);
			return;
		}

		// Confirming stores the path despite the failed validation, while cancelling leaves the
		// setting unchanged.
		new AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(103839))
			.SetMessage(StringTable.GetString(103831))
			.SetPositiveButton(StringTable.GetString(103884), (sender2, e2) => LogProfileFile(path))
			.SetNegativeButton(StringTable.GetString(103873), delegate { })
			.Create()
			.Show();
	}

	void ProfileItem_Click(object sender, EventArgs e)
	{
		var item = (QuickListItem)sender;
		var profile = (ValueEntry)item.Tag;
		if (profile == null)
			return;

		var page = new LogProfilePage
		{
			LogFilePath = profile.Label,
			OptionsMenuHidden = profile.Highlighted,
			IncludeParams = true
		};
		NavigationController.PushViewController(page, true);
	}

	void LogProfileFile(string fileName)
	{
		// The path is stored first, so ProfileChanged handlers read the new value.
		SettingsManager.Instance.SetProfilePath(fileName);
		ProfileChanged?.Invoke(this, null);
	}
}
