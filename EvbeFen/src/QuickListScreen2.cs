/*
 * Shows the label strings that the current session reports for one selected index as a list, or a
 * warning text in their place. Init takes the session from SettingsManager as a ValueSourceBase
 * and subscribes to its value, message and state events, and DeInit removes the same three
 * handlers. ViewDidLoad reads the labels and active flag once, and the value and state events
 * refresh them later. Each of these paths ends in UpdateView, which chooses between the warning
 * and the list. The reset menu item asks the session to reset the selected channel.
 */
using System.Linq;
using Android.OS;
using Android.Widget;
using Android.Views;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Android;


internal class QuickListScreen2 : HudViewControllerBase
    {
        protected override int LayoutId { get { return Resource.Layout.list_screen; } }


        protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }


        protected override int OptionsMenuId { get { return Resource.Menu.status_reset_menu; } }


        /// <summary>
        /// Starts empty so UpdateView can read Length before any labels have been loaded.
        /// </summary>
        private string[] dtcs = { };


        /// <summary>
        /// Set from IsActive2 on load and from StateChanged afterwards; while false, UpdateView
        /// shows the warning even when labels exist.
        /// </summary>
        private bool isUserIntegrity = false;


        private QuickListItem[] quickListItems = { };


        [Bind(Resource.Id.item_list)]
        private ListView dtcList { get; set; }


        [Bind(Resource.Id.empty_text_view_2)]
        private TextView dtcWarning { get; set; }


        private ValueSourceBase dtcsService;


        /// <summary>
        /// Index passed to every session call in this class; it is read at ViewDidLoad and again on
        /// each values event.
        /// </summary>
        public byte SelectedIndex { get; set; }


        #region IContoller


        public override void Init()
        {
            base.Init();


            // A non-null session that is not a ValueSourceBase makes this cast throw; a null
            // session stays null, so no events are subscribed.
            dtcsService = (ValueSourceBase)SettingsManager.Instance.CurrentSession;


            if (dtcsService != null)
            {
                dtcsService.ValuesChanged += this.OnDiagnosticCodesArrayForBank;
                dtcsService.MessageReceived += this.OnMessageReceived;
                dtcsService.StateChanged += this.OnUserIntegrityChanged;
            }
        }


        public override void DeInit()
        {
            // Removes exactly the handlers Init added, so later session events no longer reach
            // this controller.
            if (dtcsService != null)
            {
                dtcsService.ValuesChanged -= this.OnDiagnosticCodesArrayForBank;
                dtcsService.MessageReceived -= this.OnMessageReceived;
                dtcsService.StateChanged -= this.OnUserIntegrityChanged;
            }


            base.DeInit();
        }


        #endregion


        #region ViewController implementation


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            InsetsExtensions.SetInsetsPadding(dtcList, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
            
            if (dtcsService != null)
            {
                dtcs = dtcsService.GetLabels(SelectedIndex, dtcsService.GetValue(SelectedIndex));
                isUserIntegrity = dtcsService.IsActive2;
            }
            else
            {
                dtcs = new string[0];
                isUserIntegrity = false;
            }
            
            UpdateView();
        }


        public override bool CreateOptionsMenu(IMenu menu)
        {
            // Returns false without calling base, so no menu is built when there is no session or
            // when IsEnabled reports true for the selected index.
            if (dtcsService == null || dtcsService.IsEnabled(SelectedIndex))
            {
                return false;
            }
            
            return base.CreateOptionsMenu(menu);
        }


        public override bool OptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
            case Resource.Id.menu_reset:
                {
                    ClearDtcs();
                    
                    return true;
                }
            default:
                {
                    return base.OptionsItemSelected(item);
                }
            }
        }


        #endregion


        #region Private


        private void UpdateView()
        {
            bool showWarning;


            // The checks run in order: the inactive state first, then an empty label list, and
            // only then the list itself.
            if (!isUserIntegrity)
            {
                dtcWarning.Text = StringTable.GetString(112324);
                dtcWarning.SetTextColor(PrimaryColor);


                showWarning = true;
            }
            else if (dtcs.Length == 0)
            {
                dtcWarning.Text = StringTable.GetString(111988);
                dtcWarning.SetTextColor(TertiaryColor);


                showWarning = true;
            }
            else
            {
                // Each label becomes one QuickListText; for example, two labels give two items,
                // and a new adapter replaces the previous one.
                quickListItems = dtcs.Select(dtc => new QuickListText(dtc, null)).ToArray();


                dtcList.Adapter = new QuickListAdapter(Activity, quickListItems);


                showWarning = false;
            }


            if (showWarning)
            {
                dtcWarning.Visibility = ViewStates.Visible;
                dtcList.Visibility = ViewStates.Gone;
            }
            else
            {
                dtcWarning.Visibility = ViewStates.Gone;
                dtcList.Visibility = ViewStates.Visible;
            }
        }


        private void ClearDtcs()
        {
            dtcsService.ResetChannel(SelectedIndex);
        }


        private void OnDiagnosticCodesArrayForBank(object sender, uint[] codes)
        {
            // Only the entry at SelectedIndex is used; that single code is turned into labels by
            // GetLabels.
            uint code = codes[SelectedIndex];


            dtcs = dtcsService.GetLabels(SelectedIndex, code);


            UpdateView();
        }


        private void OnMessageReceived(object sender, string message)
        {
            ShowError(message);
        }


        private void OnUserIntegrityChanged(object sender, bool isUserIntegrity)
        {
            // The parameter has the same name as the field, so this. is needed to assign the
            // field.
            this.isUserIntegrity = isUserIntegrity;
            this.UpdateView();
        }


        #endregion
    }
