/*
 * Edits one dashboard threshold: an optional numeric value, a type that can be Alarm or WarmingUp,
 * and an audible flag. Callers put the threshold into the launch intent with
 * WriteThresholdToIntent and the two color strings with PutStringExtras. OnCreate loads state
 * either from that intent or from the saved bundle, then UpdateItems rebuilds the list from the
 * three fields. Clicking a row opens a dialog whose callback writes a field and rebuilds the list.
 * Pressing back returns the edited threshold under the keys that ReadThresholdFromIntent reads.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Dashboards;
using EvbeFen.XmlFiles;
using DrareTo.Droid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

[Activity(Label = "Edit threshold")]
class ThresholdEditActivity : PresenterActivity
{
    /// <summary>
    /// A null value means no threshold number is set; it is then shown as a fixed placeholder
    /// string and is left out of the bundle and the result intent.
    /// </summary>
    float? _value;
    DashboardThresholdType _type;
    bool _audible;

    private Android.Graphics.Color _red;
    private Android.Graphics.Color _green;
    private ListView _listView;
    private QuickListAdapter _adapter;

    /// <summary>
    /// OnCreate parses these two strings as the colors for the Alarm and WarmingUp rows, so the
    /// caller must add them to the same intent that launches this activity.
    /// </summary>
    public static void PutStringExtras(string valueTitle, string typeTitle, Intent intent)
    {
        intent.PutExtra(ResourceText.GetString(855925), valueTitle);
        intent.PutExtra(ResourceText.GetString(855918), typeTitle);
    }

    /// <summary>
    /// These keys match the ones OnCreate reads on a fresh start. The value extra is only written
    /// when present, so HasExtra can tell a missing value from zero.
    /// </summary>
    public static void WriteThresholdToIntent(XmlDashboardThreshold threshold, Intent intent)
    {
        if (threshold.Value != null)
        {
            intent.PutExtra(ResourceText.GetString(855903), threshold.Value.Value);
        }
        intent.PutExtra(ResourceText.GetString(855893), (int)threshold.Type);
        intent.PutExtra(ResourceText.GetString(855880), threshold.FlashScreen);
    }

    /// <summary>
    /// Reads the result that OnBackPressed sets, using that method's keys rather than the launch
    /// keys. A missing type becomes enum value 0 and a missing flag becomes false.
    /// </summary>
    public static XmlDashboardThreshold ReadThresholdFromIntent(Intent intent)
    {
        XmlDashboardThreshold threshold = new XmlDashboardThreshold();
        if (intent.HasExtra(ResourceText.GetString(855292)))
        {
            threshold.Value = intent.GetFloatExtra(ResourceText.GetString(855292), 000);
        }
        threshold.Type = (DashboardThresholdType)intent.GetIntExtra(ResourceText.GetString(855282), 0);
        threshold.FlashScreen = intent.GetBooleanExtra(ResourceText.GetString(855273), false);
        return threshold;
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When the launch is redirected, no views or state are set up, so no other method here
        // should run.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.content_listview);
        var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        SetActionBar(toolbar);

        _listView = FindViewById<ListView>(Resource.Id.list);
        _listView.ItemClick += _listView_ItemClick;

        // On a fresh start the state comes from the launch intent; otherwise it comes from the
        // bundle that OnSaveInstanceState filled.
        if (IsFreshStart)
        {
            if (Intent.HasExtra(ResourceText.GetString(855903)))
            {
                _value = Intent.GetFloatExtra(ResourceText.GetString(855903), 000);
            }
            else
            {
                _value = null;
            }
            _type = (DashboardThresholdType)Intent.GetIntExtra(ResourceText.GetString(855893), 0);
            _audible = Intent.GetBooleanExtra(ResourceText.GetString(855880), false);
        }
        else
        {
            if (savedInstanceState.ContainsKey(ResourceText.GetString(855269)))
            {
                _value = savedInstanceState.GetFloat(ResourceText.GetString(855269));
            }
            else
            {
                _value = null;
            }
            _type = (DashboardThresholdType)savedInstanceState.GetInt(ResourceText.GetString(855259));
            _audible = savedInstanceState.GetBoolean(ResourceText.GetString(855262));
        }
        // The colors always come from the intent, even when the activity is restored, and fall
        // back to the theme colors when a string does not parse.
        _red = HexColorConverter.ParseColor(Intent.GetStringExtra(ResourceText.GetString(855925)), ThemeColors.AccentColor);
        _green = HexColorConverter.ParseColor(Intent.GetStringExtra(ResourceText.GetString(855918)), ThemeColors.LinkColor);
        UpdateItems();
    }

    /// <summary>
    /// The result is set before base.OnBackPressed finishes the activity, so the caller receives
    /// the edited threshold with result Ok.
    /// </summary>
    public override void OnBackPressed()
    {
        var data = new Intent();
        if (_value.HasValue)
        {
            data.PutExtra(ResourceText.GetString(855292), _value.Value);
        }
        data.PutExtra(ResourceText.GetString(855282), (int)_type);
        data.PutExtra(ResourceText.GetString(855273), _audible);
        SetResult(Android.App.Result.Ok, data);
        base.OnBackPressed();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);
        if (_value.HasValue)
        {
            outState.PutFloat(ResourceText.GetString(855269), _value.Value);
        }
        outState.PutInt(ResourceText.GetString(855259), (int)_type);
        outState.PutBoolean(ResourceText.GetString(855262), _audible);
    }

    /// <summary>
    /// Only the type is taken from the returned data, and the list is rebuilt to show it.
    /// </summary>
    protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
    {
        _type = (DashboardThresholdType)data.GetIntExtra(ResourceText.GetString(855242), 0);

        UpdateItems();
    }

    private void UpdateItems()
    {
        var value = _value.HasValue ? _value.ToString() : ResourceText.GetString(855233);

        var color = _red;
        var title = ResourceText.GetString(855238);
        // Alarm keeps the red color and its title, and WarmingUp switches to green. Any other type
        // throws, so _type must hold one of these two values whenever the list is built.
        if (_type == DashboardThresholdType.WarmingUp)
        {
            color = _green;
            title = ResourceText.GetString(855228);
        }
        else if (_type != DashboardThresholdType.Alarm)
        {
            throw new Exception(ResourceText.GetString(855209));
        }

        var items = new List<QuickListItem>();
        items.Add(new QuickListNameValue(ResourceText.GetString(855187), value, ResourceText.GetString(855187)));
        items.Add(new QuickListNameValueColor(ResourceText.GetString(855177), title, color, ResourceText.GetString(855177)));
        // The audible switch is shown only for Alarm. Its lambda writes _audible directly and does
        // not rebuild the list.
        if (_type != DashboardThresholdType.WarmingUp)
        {
            items.Add(new QuickListSwitch(ResourceText.GetString(855180), _audible, (sender, isChecked) =>
            {
                _audible = isChecked;
            }, null));        
        }

        // A new adapter is built on every update, so the click handler must index this current
        // adapter.
        _adapter = new QuickListAdapter(this, items.ToArray());
        _listView.Adapter = _adapter;
    }

    void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Each row's tag is the same string as its name, and rows with a null tag are ignored.
        var tag = (string)_adapter[e.Position].Tag;
        if (tag == null)
        {
            return;
        }
        if (tag == ResourceText.GetString(855187))
        {
            SetValue(ResourceText.GetString(855149), _value, (value) => { _value = value; UpdateItems(); });
        }
        else if (tag == ResourceText.GetString(855177))
        {
            SetType(ResourceText.GetString(855133), _type, (type) => { _type = type; UpdateItems(); });
        }
    }

    private void SetValue(string title, float? value, Action<float?> valueChanged)
    {
        EditText input = new EditText(this);
        // Signed decimal input allows values such as -3.5.
        input.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
        if (value.HasValue == false)
        {
            input.Text = "";
        }
        else
        {
            input.Text = value.Value.ToString();
        }
        new AlertDialog.Builder(this).SetTitle(title)
        .SetCancelable(false)
        .SetView(input)
        .SetPositiveButton(ResourceText.GetString(855114), (sender, args) =>
        {
            // An empty box clears the value to null. Text that does not parse, such as "1.2.3",
            // calls nothing, so the old value stays. For example, "12.5" sets _value to 12.5 and
            // rebuilds the list.
            if (input.Text == "")
            {
                valueChanged(null);
            }
            else
            {
                float v;
                if (float.TryParse(input.Text, out v))
                {
                    valueChanged(v);
                }
            }
        }).SetNegativeButton(ResourceText.GetString(855119), delegate { })
            .Show();
    }

    private void SetType(string title, DashboardThresholdType type, Action<DashboardThresholdType> typeChanged)
    {
        var choices = new[]
        {
            ResourceText.GetString(855108),
            ResourceText.GetString(855098)
        };
        // The preselected row comes from the field _type, not from the type parameter. This works
        // only because choice index and enum value line up.
        var selected = (int)_type;
        new AlertDialog.Builder(this).SetTitle(title)
        .SetCancelable(false)
        .SetSingleChoiceItems(choices, selected, (sender, args) =>
        {
            ((Dialog)sender).Dismiss();
            // The chosen index is cast straight to the enum, so picking the second entry gives
            // type value 1. The dialog is dismissed before the callback rebuilds the list.
            typeChanged((DashboardThresholdType)args.Which);
        }).SetNegativeButton(ResourceText.GetString(855095), delegate { })
            .Show();
    }
}
