using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "DTC tool")]
internal class DtcToolActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(DtcListScreen);

	private class DtcListScreen : ActivityHostBase<DtcToolActivity>
	{
		ResourceLoader.LoadResult[] dtcs;

		/// <summary>
		/// The cast throws InvalidCastException if the current device is not a ResourceLoader.
		/// </summary>
		ResourceLoader Eco => (ResourceLoader)LoggingPreferencesManager.Instance.Device;

		protected override void OnCreateWithState(Bundle bundle)
		{
			base.OnCreateWithState(bundle);

			Activity.SetContentView(Resource.Layout.activity_dtcs);

			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

			var ecusView = Activity.FindViewById<ListView>(Resource.Id.ecus);
			ecusView.ItemClick += EcusView_ItemClick;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Inflate the menu so we've got some buttons up the top
			Activity.MenuInflater.Inflate(Resource.Menu.menu_dtcs, menu);

			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.clearEcuDtcs:
					ClearEcuDtcs();
					break;
				default:
					return base.OnOptionsItemSelected(item);
			}
			return true;
		}

		private void EcusView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// e.Position indexes dtcs directly because CreateAdapter builds one row per entry in
			// the same order.
			var dtc = dtcs[e.Position];
			var status = dtc.Status;
			// Only Pending or Loaded modules open details; taps on Missing or Failed rows are
			// ignored.
			if (status == ResourceLoader.LoadStatus.Pending || status == ResourceLoader.LoadStatus.Loaded)
			{
				DtcActivity.Session = dtc;
				Activity.StartActivityOnce(typeof(DtcActivity));
			}
		}

		private void CreateAdapter()
		{
			var items = new QuickListItem[dtcs.Length];
			for (int i = 0; i < dtcs.Length; i++)
			{
				var dtc = dtcs[i];

				string title = "";
				Color valueColor = Color.Black;

				switch (dtc.Status)
				{
					case ResourceLoader.LoadStatus.Pending:
						title = ResourceText.GetString(844175);
						valueColor = Color.LightGray;
						break;
					case ResourceLoader.LoadStatus.Loaded:
						// Each chunk counts as one fault code, so 3 chunks are formatted into the
						// title and shown in red, while 0 shows the "none" text in dark grey.
						var dtcCount = dtc.Chunks.Length;
						if (dtcCount > 0)
						{
							title = string.Format(ResourceText.GetString(844136), dtcCount);
							valueColor = Color.Red;
						}
						else
						{
							title = ResourceText.GetString(844131);
							valueColor = Color.DarkGray;
						}
						break;
					case ResourceLoader.LoadStatus.Missing:
						title = ResourceText.GetString(844123);
						valueColor = Color.LightGray;
						break;
					case ResourceLoader.LoadStatus.Failed:
						title = ResourceText.GetString(844106);
						valueColor = Color.Red;
						break;
				}

				items[i] = new QuickListNameValue(dtc.Entry.FamilyName, title, null)
				{
					ValueColor = valueColor,
				};
			}

			Activity.FindViewById<ListView>(Resource.Id.ecus).Adapter = new QuickListAdapter(Activity, items);
		}

		private void UpdateList()
		{
			CreateAdapter();
		}

		protected override void OnStarted()
		{
			base.OnStarted();

			// Results are loaded only once per screen; later starts just rebuild the list from
			// the cached array.
			if (dtcs != null)
			{
				UpdateList();
			}
			else if (!IsBusy)
			{
				TaskExtensions.Forget(RunEcuDtcs());
			}
		}

		/// <summary>
		/// This function is called if the options menu item for clearing a specific ECUs DTCs is called.
		/// </summary>
		public void ClearEcuDtcs()
		{
			// Does nothing until a first load has produced results, or while another operation is
			// still running.
			if (dtcs != null && !IsBusy)
			{
				TaskExtensions.Forget(ClearEcuDtcsAsync());
			}
		}

		/// <summary>
		/// This function queries the vehicle for the list of possible DTCs, and if we're configured to save these to a
		/// file for later analysis, we call the helper function to write this out to a file.
		/// </summary>
		async Task RunEcuDtcs()
		{
			// The flag is set before the first await so overlapping calls see it immediately.
			IsBusy = true;
			try
			{
				Activity.ShowProgress(null, -1);
				try
				{
					dtcs = await Eco.LoadAllAsync();
					UpdateList();

					if (LoggingPreferencesManager.Instance.Settings.SaveDtcsToArchive)
					{
						// A file is written only when archiving is enabled and at least one result
						// is a failure.
						if (ResourceLoader.HasFailures(dtcs))
							SaveDtcsToFile(dtcs);
					}
				}
				catch (Exception e)
				{
					Activity.ShowErrorMessage(e.Message);
					return;
				}
				Activity.HideProgress();
			}
			finally
			{
				IsBusy = false;
			}
		}

		async Task ClearEcuDtcsAsync()
		{
			IsBusy = true;
			try
			{
				Activity.ShowProgress(null, -1);
				try
				{
					await Eco.ProcessAllAsync(dtcs);
				}
				catch (Exception e)
				{
					// Once a clear has failed, the previous codes no longer reflect the vehicle,
					// so the list is emptied rather than left stale.
					dtcs = new ResourceLoader.LoadResult[0];
					UpdateList();
					Activity.ShowErrorMessage(e.Message);
					return;
				}

				try
				{
					// The list is reloaded after clearing so it shows what the modules now report.
					dtcs = await Eco.LoadAllAsync();
					UpdateList();
				}
				catch (Exception e)
				{
					Activity.ShowErrorMessage(e.Message);
					return;
				}
				Activity.HideProgress();
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// This function takes the DTCs result and writes it out to a file for later viewing.
		/// </summary>
		void SaveDtcsToFile(ResourceLoader.LoadResult[] dtcResult)
		{
			var prefs = LoggingPreferencesManager.Instance;
			TuningFiles.SaveDtcFile(TuningFiles.BuildMetadata(prefs.Catalog, prefs.Records, prefs.SelectedName, prefs.CalibrationIds, prefs.IsDemoVehicle), Eco, dtcResult);
		}
	}
}
