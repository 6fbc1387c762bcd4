/*
 * An activity whose nested screen shows details of one file, named by a string extra on the
 * launching intent. It opens the file as a PackedArchive and lists four stored string values, plus
 * the file's size on disk. If building the list throws, the error is traced and an empty-state
 * text replaces the list. The options menu can delete the file after a confirmation dialog, or
 * flash it through the inherited FlashFile.
 */
using System.Diagnostics;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;
using DrareTo.Droid;

/// <summary>
/// File information activity.
///
/// Displays contents of a given file.
/// </summary>
[Activity(Label = "Programming log")]
internal class ProgrammingLogActivity : PresenterActivity
{
	protected override System.Type PresenterType => typeof(ProgrammingLogScreen);

	private class ProgrammingLogScreen : FileSharingHostBase<ProgrammingLogActivity>
	{
		QuickListAdapter m_adapter;

		ListView m_listView;

		TextView m_empty;

		string m_filename;

		protected override void OnFirstCreate()
		{
			base.OnFirstCreate();

			// The file name is read only here, and every later step uses it; BuildList depends on
			// it being set first.
			m_filename = Activity.Intent.GetStringExtra(ResourceText.GetString(845843));
		}

		protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);

			Activity.SetContentView(Resource.Layout.file_information);

			m_listView = Activity.FindViewById<ListView>(Resource.Id.list_view);

			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

			m_empty = Activity.FindViewById<TextView>(Resource.Id.empty_text_view);

			// Any exception from opening the archive, reading a key or sizing the file ends up in
			// the catch below.
			try
			{
				BuildList();
				m_empty.Visibility = ViewStates.Invisible;
			}
			catch (System.Exception x)
			{
				Trace.TraceError(ResourceText.GetString(861335) + x.Message);
				
				// The empty-state text and the list swap visibility, so only one of the two is
				// ever shown.
				m_empty.Text = ResourceText.GetString(861301);
				m_listView.Visibility = ViewStates.Invisible;
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			Activity.MenuInflater.Inflate(Resource.Menu.file_information, menu);

			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.delete_file:
					ShowDeleteConfirmation();
					break;

				case Resource.Id.flash_file:
					StartFlash();
					break;
			}

			// Base handling still runs for every item, including the two handled above.
			return base.OnOptionsItemSelected(item);
		}

		void BuildList()
		{
			System.Collections.Generic.List<QuickListItem> items = new System.Collections.Generic.List<QuickListItem>();

			items.Add(new QuickListHeader(ResourceText.GetString(861260)));

			PackedArchive reader = PackedArchive.OpenFile(m_filename, true);

			try
			{
				items.Add(new QuickListNameValue(ResourceText.GetString(861251), reader.GetString(ResourceText.GetString(861243))));
				items.Add(new QuickListNameValue(ResourceText.GetString(861236), reader.GetString(ResourceText.GetString(861228))));
				items.Add(new QuickListNameValue(ResourceText.GetString(861232), reader.GetString(ResourceText.GetString(861232))));
				items.Add(new QuickListNameValue(ResourceText.GetString(861220), reader.GetString(ResourceText.GetString(861210))));
			}
			finally
			{
				// Disposal happens even if a read throws, and the exception then reaches the catch
				// in OnCreateWithState.
				if (reader is System.IDisposable disposable)
				{
					disposable.Dispose();
				}
			}

			string fileSizeString =
				SizeFormatter.FormatFileSizeNumbers((ulong)new Java.IO.File(m_filename).Length());

			items.Add(new QuickListNameValue(ResourceText.GetString(861200), fileSizeString));

			// Items appear in the order added: the header, the four archive values, then the size.
			m_adapter = new QuickListAdapter(Activity, items.ToArray());
			m_listView.Adapter = m_adapter;
		}

		void ShowDeleteConfirmation()
		{
			new AlertDialog.Builder(Activity)
				.SetMessage(ResourceText.GetString(861194))
				.SetPositiveButton(ResourceText.GetString(861688),
					(s, e) =>
					{
						TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step5, m_filename, false));

						// Only a confirmed deletion sets FirstUser as the result before the
						// activity finishes. Cancelling just dismisses the dialog.
						Activity.SetResult(Result.FirstUser);
						Activity.Finish();
					})
				.SetNegativeButton(ResourceText.GetString(861681), (s, e) =>
				{
				})
				.Create()
				.Show();
		}

		void StartFlash()
		{
			// These are the same settings the delete path passes to TuningFiles.DeleteFile.
			LoaderSettings settings = new LoaderSettings(ProcessingStep.Step5, m_filename, false);

			FlashFile(settings);
		}
	}
}
