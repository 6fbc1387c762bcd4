/*
 * Shows a list of input entries taken from the active record's settings, lets the user edit their
 * values, and keeps them in step with a device object obtained from the logging preferences
 * manager. OnFirstCreate subscribes to the device's events and builds the entry list once.
 * OnCreateWithState then builds the views on every creation, binds that list to an adapter and
 * shows either the list or a no-inputs message. Samples from the device overwrite each entry's
 * ratio and refresh the adapter, while edits made in the adapter go back to the device through
 * SetSample. A list footer shows a dealer logo, looked up first synchronously and, if that fails,
 * by an async fetch that OnFinalDestroy can cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using EvbeFen.WebApi.DealerLocator;
using System;

[Activity(Label = "Custom inputs")]
class CustomInputsActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(CustomInputsFragment);

    /// <summary>
    /// The else branch in OnCreateWithState relies on noInputsShown and dealerLogo keeping their
    /// values from an earlier creation.
    /// </summary>
    private class CustomInputsFragment : ActivityHostBase<CustomInputsActivity>
    {
        private const int LayoutCustomInputs = 2131296274;
        private const int LayoutInputsFooter = 2131296270;
        private const int IdToolbar = 2131165417;
        private const int IdInputsList = 2131165303;
        private const int IdNoInputsText = 2131165276;
        private const int IdDealerLogo = 2131165307;

        #region Fields

        private PageProcessor viewModel;
        private ListView inputListView;
        private ImageView logo;
        private TextView noInputsView;
        private SettingsAdapter adapter;
        /// <summary>
        /// Built once in PopulateInputSourcesList; each entry's Count is the index into the
        /// record's settings and into the device's sample array, not the entry's position in this
        /// list.
        /// </summary>
        private List<BoostEntry> inputs;
        private CancellationTokenSource loadLogoTokenSrc;
        private Bitmap dealerLogo;
        /// <summary>
        /// Records which view was last shown, so a recreated view restores that state instead of
        /// recomputing it from ViewModel.
        /// </summary>
        private bool noInputsShown;

        #endregion
        #region Properties

        private PageProcessor ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        #endregion

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();
            // The cast throws if Device has another type; a null Device leaves ViewModel null,
            // which leads to the no-inputs message and an empty list.
            ViewModel = (PageProcessor)LoggingPreferencesManager.Instance.Device;
            if (ViewModel != null)
            {
                ViewModel.ActiveChanged += ActiveChangedEventHandler;
                ViewModel.SamplesChanged += AccelDataEventHandler;
                ViewModel.ErrorRaised += LogUSB;
            }
            // OnCreateWithState calls inputs.ToArray(), so this list must exist before the views
            // are built.
            PopulateInputSourcesList();
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(LayoutCustomInputs);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(IdToolbar));

            inputListView = Activity.FindViewById<ListView>(IdInputsList);
            noInputsView = Activity.FindViewById<TextView>(IdNoInputsText);

            // The adapter receives the entries as an array; its ValueChanged event carries each
            // edited entry to InputValueChangedEventHandler.
            adapter = new SettingsAdapter(Activity, inputs.ToArray());
            adapter.ValueChanged += InputValueChangedEventHandler;
            ((AdapterView<IListAdapter>)inputListView).Adapter = adapter;

            // The footer is inflated without a parent, and its logo stays hidden until a bitmap is
            // available.
            View footer = Activity.LayoutInflater.Inflate(LayoutInputsFooter, null);
            logo = footer.FindViewById<ImageView>(IdDealerLogo);
            logo.Visibility = ViewStates.Gone;
            inputListView.AddFooterView(footer);

            // On a fresh start the shown view depends on whether a device exists and the logo
            // lookup begins; otherwise the saved flag and cached bitmap are reused, so no lookup
            // is repeated.
            if (Activity.IsFreshStart)
            {
                if (ViewModel == null)
                {
                    ShowNoInputs();
                }
                else
                {
                    ShowInputsList();
                }

                ImageDescriptor.ImageHeader header = LoggingPreferencesManager.Instance.ActiveRecord.Header;
                if (header != null)
                {
                    // Tries the synchronous lookup first; if any step returns false, the async
                    // fetch starts and its task is not awaited.
                    if (TryGetDealerLogo(header.Checksum))
                    {
                        logo.SetImageBitmap(dealerLogo);
                        logo.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        RetrieveDealerLogo(header.Checksum).Forget();
                    }
                }
            }
            else
            {
                if (noInputsShown)
                {
                    ShowNoInputs();
                }
                else
                {
                    ShowInputsList();
                }

                if (dealerLogo != null)
                {
                    logo.SetImageBitmap(dealerLogo);
                    logo.Visibility = ViewStates.Visible;
                }
            }
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            // Set on every start so the screen stays awake while the inputs are displayed.
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        protected override void OnStopped()
        {
            // Clears the flag set in OnStarted, so the screen may sleep once the activity is
            // stopped.
            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            base.OnStopped();
        }

        protected override void OnDestroyed()
        {
            ((AdapterView<IListAdapter>)inputListView).Adapter = null;

            adapter.ValueChanged -= InputValueChangedEventHandler;
            adapter = null;

            base.OnDestroyed();
        }

        protected override void OnFinalDestroy()
        {
            if (ViewModel != null)
            {
                ViewModel.ActiveChanged -= ActiveChangedEventHandler;
                ViewModel.SamplesChanged -= AccelDataEventHandler;
                ViewModel.ErrorRaised -= LogUSB;
            }

            // Read into a local because RetrieveDealerLogo sets the field to null when it
            // finishes.
            var tknSrc = loadLogoTokenSrc;
            if (tknSrc != null)
                tknSrc.Cancel();

            base.OnFinalDestroy();
        }

        /// <summary>
        /// Walks from dongle to dealer to document through the client's Try methods and returns
        /// false at the first failed lookup. It returns true when the dealer has no logo, and in
        /// that case dealerLogo is not set.
        /// </summary>
        private bool TryGetDealerLogo(uint userDongleId)
        {
            DealerLocatorClient webApiAccess = new DealerLocatorClient();

            EvbeFen.WebApi.DealerLocator.Dongle dongle;
            if (!webApiAccess.TryGetDongle(userDongleId, out dongle))
                return false;

            EvbeFen.WebApi.DealerLocator.Dealer dealer;
            if (!webApiAccess.TryGetDealer(dongle.DealerId, out dealer))
                return false;

            if (!dealer.HasLogo)
                return true;

            byte[] bytes;
            if (!webApiAccess.TryGetDocument(dealer.Id, out bytes))
                return false;

            dealerLogo = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            return true;
        }

        private async Task RetrieveDealerLogo(uint userDongleId)
        {
            // The source is stored in the field so OnFinalDestroy can cancel a fetch still in flight.
            loadLogoTokenSrc = new CancellationTokenSource();
            try
            {
                DealerLocatorClient webApiAccess = new DealerLocatorClient();

                // Retrieve dealer Id
                EvbeFen.WebApi.DealerLocator.Dongle dongle = await webApiAccess.FetchDongleAsync(userDongleId, loadLogoTokenSrc.Token);
                if (dongle == null)
                    return;

                var dealer = await webApiAccess.FetchDealerAsync(dongle.DealerId, loadLogoTokenSrc.Token);
                // HasLogo is compared with true, so a null value counts as no logo.
                if (dealer == null || dealer.HasLogo != true)
                    return;

                // Retrieve the dealer's logo
                byte[] bytes = await webApiAccess.FetchDocumentAsync(dongle.DealerId, loadLogoTokenSrc.Token);
                if (bytes == null)
                    return;

                dealerLogo = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                logo.SetImageBitmap(dealerLogo);
                logo.Visibility = ViewStates.Visible;

                webApiAccess = null;
            }
            catch (OperationCanceledException) { }
            catch (System.Net.WebException) { }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }

            // Reached on every path except an early return, so after an early return the finished
            // source remains and a later OnFinalDestroy cancels it harmlessly.
            loadLogoTokenSrc = null;
        }

        /// <summary>
        /// Each entry reads the sample at its own Count index; for example, with only settings 0
        /// and 2 active, the two entries take accelData[0] and accelData[2], and accelData[1] is
        /// ignored.
        /// </summary>
        private void AccelDataEventHandler(object sender, float[] accelData)
        {
            for (int i = 0; i < inputs.Count; ++i)
            {
                BoostEntry input = inputs[i];
                input.Ratio = accelData[input.Count];
            }

            adapter.NotifyDataSetChanged();
        }

        private void InputValueChangedEventHandler(object sender, BoostEntry input)
        {
            // Writes back at the entry's Count, the same index the sample handler reads from, so
            // an edit and the next incoming sample refer to the same slot.
            ViewModel.SetSample(input.Count, input.Ratio);
        }

        private void PopulateInputSourcesList()
        {
            inputs = new List<BoostEntry>();

            if (ViewModel != null)
            {
                ImageDescriptor record = LoggingPreferencesManager.Instance.ActiveRecord;
                int count = record.Settings.Length;
                float[] ratios = ViewModel.GetSamples();

                for (int i = 0; i < count; ++i)
                {
                    // Only settings whose Mode differs from its default get an entry. Names and
                    // the ratios from GetSamples are indexed in parallel with Settings, so
                    // settings with modes [default, X] give a single entry with Count 1 and the
                    // ratio ratios[1].
                    if (record.Settings[i].Mode != default)
                    {
                        inputs.Add(new BoostEntry()
                        {
                            Label = record.Names[i],
                            Owner = record.Settings[i],
                            Count = i,
                            Ratio = ratios[i]
                        });
                    }
                }
            }
        }

        private void ShowNoInputs()
        {
            // Sets the flag as well as the views, so a later recreation shows the same message.
            noInputsView.Text = Activity.GetString(Resource.String.label_no_inputs);
            noInputsView.Visibility = ViewStates.Visible;
            inputListView.Visibility = ViewStates.Invisible;
            noInputsShown = true;
        }

        private void ShowInputsList()
        {
            noInputsView.Text = "";
            noInputsView.Visibility = ViewStates.Invisible;
            inputListView.Visibility = ViewStates.Visible;
            noInputsShown = false;
        }

        private void LogUSB(object sender, string msg)
        {
            Activity.ShowErrorMessage(msg);
        }

        /// <summary>
        /// Switches only which view is visible; the entry list built in PopulateInputSourcesList is
        /// not rebuilt when the device becomes active.
        /// </summary>
        private void ActiveChangedEventHandler(object sender, bool active)
        {

            if (active == true)
            {
                ShowInputsList();
            }
            else
            {
                ShowNoInputs();
            }
 
        }
    }
}
