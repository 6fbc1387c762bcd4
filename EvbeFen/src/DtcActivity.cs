/*
 * Shows the diagnostic trouble codes held in the static Session, with a status line, and lets a
 * menu item run a new read. The activity hands its lifecycle to the nested DtcScreen presenter. On
 * creation the presenter reads Session to set the title and build the list and status, and on
 * final destroy it clears Session. Session must be set before the activity starts, because
 * creation reads it with no null check.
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

[Activity(Label = "DTCs")]
class DtcActivity : PresenterActivity
{
	public static ResourceLoader.LoadResult Session { get; set; }

	protected override Type PresenterType => typeof(DtcScreen);

	private class DtcScreen : ActivityHostBase<DtcActivity>
	{
		/// <summary>
		/// The device from the preferences singleton is cast to ResourceLoader, so any other device
		/// type makes this cast throw.
		/// </summary>
		private ResourceLoader Loader => (ResourceLoader)LoggingPreferencesManager.Instance.Device;

		protected override void OnCreateWithState(Bundle savedState)
		{
			base.OnCreateWithState(savedState);
			Activity.SetContentView(Resource.Layout.dtc_screen);
			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
			Activity.Title = DtcActivity.Session.Entry.FamilyName;
			RefreshViews();
		}

		protected override void OnFinalDestroy()
		{
			// Session is cleared at the finish, so the views built from it in OnCreateWithState
			// must be populated before this runs; a later read then needs Session set again.
			DtcActivity.Session = null;
			base.OnFinalDestroy();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			Activity.MenuInflater.Inflate(Resource.Menu.dtc_menu, menu);
			var result = base.OnCreateOptionsMenu(menu);
			return result;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.MenuClear)
			{
				StartLoading();
				return true;
			}
			var result = base.OnOptionsItemSelected(item);
			return result;
		}

		private void PopulateCodeList()
		{
			var loader = Loader;
			var codes = DtcActivity.Session.Chunks;
			// A null Chunks array gives an empty list instead of an exception. Each code's
			// ToString becomes the row name, and the loader resolves the description against
			// Session.Entry.
			var items = new QuickListItem[codes != null ? DtcActivity.Session.Chunks.Length : 0];
			for (var index = 0; index < items.Length; index++)
			{
				var code = DtcActivity.Session.Chunks[index];
				var name = code.ToString();
				var description = loader.ResolveName(DtcActivity.Session.Entry, code);
				items[index] = new QuickListNameValue(name, description, null);
			}

			var listView = Activity.FindViewById<ListView>(Resource.Id.ListItems);
			listView.Adapter = new QuickListAdapter(Activity, items);
		}

		private void UpdateStatusText()
		{
			string statusText = null;
			var status = DtcActivity.Session.Status;
			// A default status shows one message, and a non-default status with no codes shows
			// another. When codes are present, no message is chosen.
			if (status == default(ResourceLoader.LoadStatus))
			{
				statusText = ResourceText.GetString(844094);
			}
			else if (DtcActivity.Session.Chunks.Length == 0)
			{
				statusText = ResourceText.GetString(844054);
			}

			var statusView = Activity.FindViewById<TextView>(Resource.Id.LabelDtcStatus);
			// A null message becomes empty text, which clears any message left from an earlier
			// refresh.
			statusView.Text = (statusText ?? "");
		}

		private void RefreshViews()
		{
			PopulateCodeList();
			UpdateStatusText();
		}

		public void StartLoading()
		{
			if (!IsBusy)
			{
				// The task is not awaited here. ReadDtcsAsync catches its own exceptions.
				TaskExtensions.Forget(ReadDtcsAsync());
			}
		}

		private async Task ReadDtcsAsync()
		{
			IsBusy = true;
			try
			{
				Activity.ShowProgress(null, -1);
				try
				{
					// IsBusy is set here and cleared in the
					// finally, so StartLoading ignores the menu action while a read is running.
					await Loader.ProcessEntryAsync(DtcActivity.Session.Entry);
					// After the read, a non-default status empties the code list and redraws both
					// views. A default status leaves the views unchanged.
					if (DtcActivity.Session.Status != default(ResourceLoader.LoadStatus))
					{
						DtcActivity.Session.Chunks = new DiagnosticTroubleCode[0];
						RefreshViews();
					}
				}
				catch (TimeoutException ex)
				{
					// On a timeout with a ConfigType set, the unsupported dialog is shown and
					// execution falls through to HideProgress. Otherwise, as with any other
					// exception, the error is shown and the method returns without hiding the
					// progress indicator.
					if (LoggingPreferencesManager.Instance.Catalog.ConfigType != null)
					{
						ShowUnsupportedDialog();
					}
					else
					{
						Activity.ShowErrorMessage(ex.Message);
						return;
					}
				}
				catch (Exception ex)
				{
					Activity.ShowErrorMessage(ex.Message);
					return;
				}
				Activity.HideProgress();
			}
			finally
			{
				IsBusy = false;
			}
		}

		private void ShowUnsupportedDialog()
		{
			// The neutral button's handler is empty, so pressing it only dismisses the dialog.
			var dialog = new AlertDialog.Builder(Activity).SetMessage(ResourceText.GetString(845561)).SetNeutralButton(ResourceText.GetString(845415), delegate
			{
			}).Create();
			dialog.Show();
		}
	}
}
