/*
 * Shows the items of one module from the active record that pass the record's mask, and lets their
 * numeric values be edited through a device cache. OnFirstCreate fetches the cache, subscribes to
 * its events, selects the module and stores the filtered items and a copy of the values.
 * OnCreateWithState builds the views and binds an adapter over those stored items and that
 * dictionary, or shows the waiting message when nothing was loaded. Cache events refill the
 * dictionary, switch between the list and the waiting view, or show errors, and edits from the
 * adapter are written back to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrareTo.Droid;

[global::Android.App.Activity]
internal class FileListActivity2 : PresenterActivity {
    protected override Type PresenterType => typeof(FileListScreen);
    private class FileListScreen : ActivityHostBase<FileListActivity2> {
        private global::Android.Widget.ListView listView;
        private global::Android.Widget.TextView statusText;
        private SettingsAdapter2 adapter;
        private MaskedItem[] items;
        private Dictionary<int, float> values;
        private PageCache3 Cache { get; set; }
        protected override void OnFirstCreate() {
            base.OnFirstCreate();
            Cache = (PageCache3)LoggingPreferencesManager.Instance.Device;
            // With no cache, setup stops here and items stays null, so OnCreateWithState shows the
            // waiting view and no cache handlers are attached.
            if (Cache == null) {
                return;
            }
            Cache.ValuesChanged += OnValuesChanged;
            Cache.ActiveChanged += OnActiveChanged;
            Cache.ErrorRaised += OnErrorRaised;
            var index = Activity.Intent.GetIntExtra(ResourceText.GetString(860198), 0);
            var module = LoggingPreferencesManager.Instance.ActiveRecord.Entries[index];
            var mask = LoggingPreferencesManager.Instance.ActiveRecord.Checksum;
            // Any exception from selecting the module, filtering or reading values is swallowed;
            // if it comes before FilterItems returns, items stays null and the screen only shows
            // the waiting view.
            try {
                Cache.SelectModule(module, mask);
                items = FilterItems(module, mask);
                // The adapter is given this dictionary, so OnValuesChanged refills it in place
                // instead of replacing it.
                values = new Dictionary<int, float>(Cache.GetValues());
            } catch (Exception) {
            }
        }
        protected override void OnCreateWithState(global::Android.OS.Bundle savedInstanceState) {
            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.module_values);
            Activity.SetActionBar(Activity.FindViewById<global::Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
            // This extra key differs from the one read in OnFirstCreate; both fall back to module 0
            // when the extra is absent.
            var index = Activity.Intent.GetIntExtra(ResourceText.GetString(860176), 0);
            var module = LoggingPreferencesManager.Instance.ActiveRecord.Entries[index];
            Activity.Title = module.Name;
            listView = Activity.FindViewById<global::Android.Widget.ListView>(Resource.Id.ListItems);
            statusText = Activity.FindViewById<global::Android.Widget.TextView>(Resource.Id.ModuleValuesStatus);
            // Items are null when OnFirstCreate returned early or its try block failed before
            // FilterItems returned.
            if (items == null) {
                ShowWaiting();
                return;
            }
            adapter = new SettingsAdapter2(Activity, items, values);
            adapter.ValueChanged += OnItemValueChanged;
            listView.Adapter = adapter;
            ShowList();
        }
        protected override void OnStarted() {
            base.OnStarted();
            Activity.Window.AddFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
        }
        /// <summary>
        /// The keep-screen-on flag is cleared on stop and set again in OnStarted, which runs
        /// afterwards.
        /// </summary>
        protected override void OnStopped() {
            Activity.Window.ClearFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
            base.OnStopped();
        }
        protected override void OnDestroyed() {
            // Unhooking the handler and clearing the list's adapter leaves the old adapter unable
            // to call OnItemValueChanged once this view is gone.
            var current = adapter;
            if (current != null) {
                listView.Adapter = null;
                adapter.ValueChanged -= OnItemValueChanged;
                adapter = null;
            }
            base.OnDestroyed();
        }
        /// <summary>
        /// Runs only when the finishing activity is destroyed, so the cache's handlers, attached
        /// once in OnFirstCreate, stay attached while the activity is re-created.
        /// </summary>
        protected override void OnFinalDestroy() {
            if (Cache != null) {
                Cache.ValuesChanged -= OnValuesChanged;
                Cache.ActiveChanged -= OnActiveChanged;
                Cache.ErrorRaised -= OnErrorRaised;
            }
            base.OnFinalDestroy();
        }
        private void OnErrorRaised(object sender, string message) {
            Activity.ShowErrorMessage(message);
        }
        private void OnActiveChanged(object sender, bool active) {
            if (active) {
                ShowList();
            } else {
                ShowWaiting();
            }
        }
        /// <summary>
        /// A null dictionary means the values were never loaded, so cache updates are ignored.
        /// </summary>
        private void OnValuesChanged(object sender, IReadOnlyDictionary<int, float> newValues) {
            if (values == null) {
                return;
            }
            // Clearing and re-adding keeps the same instance the adapter holds; the incoming
            // dictionary has unique keys, so Add cannot meet a duplicate.
            values.Clear();
            var enumerator = newValues.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    var current = enumerator.Current;
                    var item = current.Key;
                    var value = current.Value;
                    values.Add(item, value);
                }
            } finally {
                enumerator?.Dispose();
            }
            // No adapter exists when no items were loaded, or while the activity is re-created.
            adapter?.NotifyDataSetChanged();
        }
        /// <summary>
        /// Each changed item must be a NumberedItem, or the cast throws.
        /// </summary>
        private void OnItemValueChanged(object sender, MaskedItem changed) {
            var val = (NumberedItem)changed;
            // The value sent is read from the shared dictionary under the item's Number, not from
            // the event, and a Number with no entry throws KeyNotFoundException.
            Cache.SetValue(val.Number, values[val.Number]);
        }
        private void ShowWaiting() {
            statusText.Text = ResourceText.GetString(860170);
            statusText.Visibility = global::Android.Views.ViewStates.Visible;
            listView.Visibility = global::Android.Views.ViewStates.Invisible;
        }
        private void ShowList() {
            statusText.Text = "";
            statusText.Visibility = global::Android.Views.ViewStates.Invisible;
            listView.Visibility = global::Android.Views.ViewStates.Visible;
        }
        /// <summary>
        /// Keeps module order; for example, five items of which three permit the mask give a
        /// three-element array, and when none permit it the array is empty rather than null, so an
        /// adapter with an empty list is still bound.
        /// </summary>
        private static MaskedItem[] FilterItems(ModuleDescriptor module, uint mask) {
            return (from item in module.Items
                    where item.Permits(mask)
                    select item).ToArray();
        }
    }
}
