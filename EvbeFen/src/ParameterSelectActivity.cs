/*
 * Lets the user pick one log parameter from those in the logging preference selections and returns
 * it to the caller as intent extras. OnCreate reads an optional current parameter reference and a
 * filter kind from the launching intent. BuildParamList then fills items, sorted by name, and
 * finds selectedIndex. SetupListView binds that array and pre-checks the match, and OnItemClick
 * returns the tapped entry. The reference must be parsed before BuildParamList, because
 * MatchesParamRef dereferences it, and items must exist before SetupListView binds them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using AndroidApp = Android.App;
#pragma warning disable CS1591

[AndroidApp.Activity(Label = "Parameter")]
internal class ParameterSelectActivity : PresenterActivity {
    private LogEntry2[] items;
    private int selectedIndex;
    private XmlLogParamRef paramRef;
    private ParamFilterKind filterKind;

    protected override void OnCreate(Bundle savedInstanceState) {
        base.OnCreate(savedInstanceState);
        // On a redirected launch this returns before any layout is set, so items stays null and no
        // list is built.
        if (IsLaunchRedirected) {
            return;
        }
        SetContentView(Resource.Layout.parameter_select);
        SetActionBar(FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
        paramRef = ParseParamRef(Intent);
        // A missing extra yields 0, which is ParamFilterKind.All.
        filterKind = (ParamFilterKind)Intent.GetIntExtra(ResourceText.GetString(854529), 0);
        BuildParamList();
        SetupListView();
    }

    private void BuildParamList() {
        List<Tuple<LogParam, EcuDefinition>> pairs = new List<Tuple<LogParam, EcuDefinition>>();
        foreach (LogMessage selection in LoggingPreferencesManager.Instance.GetLogParamSelections()) {
            LogParam[] parameters = selection.Parameters;
            for (int index = 0; index < parameters.Length; index++) {
                LogParam param = parameters[index];
                if (!IsIncluded(param)) {
                    continue;
                }
                pairs.Add(new Tuple<LogParam, EcuDefinition>(param, selection.Header));
            }
        }
        // Pairs are sorted before conversion so each parameter stays with its own header. The
        // order compares parameter names only, using the invariant culture.
        pairs.Sort(CompareByName);
        List<LogEntry2> entries = new List<LogEntry2>();
        foreach (Tuple<LogParam, EcuDefinition> pair in pairs) {
            LogParam param = pair.Item1;
            EcuDefinition source = pair.Item2;
            entries.Add(new LogEntry2 { Source = source, Parameter = param });
        }
        items = entries.ToArray();
        if (paramRef == null) {
            selectedIndex = -1;
        } else {
            // FindIndex gives -1 when nothing matches, the same value as having no reference, so
            // no row gets pre-checked.
            selectedIndex = Array.FindIndex(items, MatchesParamRef);
        }
    }

    private void SetupListView() {
        ListView listView = FindViewById<ListView>(Resource.Id.ListItems);
        listView.Adapter = new EcuListAdapter(this, items, Resource.Layout.parameter_select_row);
        if (selectedIndex != -1) {
            listView.SetItemChecked(selectedIndex, true);
        }
        listView.ItemClick += OnItemClick;
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e) {
        // The adapter is built from this same array, so the clicked position indexes items
        // directly.
        LogEntry2 item = items[e.Position];
        paramRef = new XmlLogParamRef(item.Parameter);
        Intent result = new Intent();
        PutParamRefExtras(result, paramRef);
        SetResult(AndroidApp.Result.Ok, result);
        Finish();
    }

    public static XmlLogParamRef ParseParamRef(Intent intent) {
        // Without the name extra the method returns null and reads none of the other extras. A
        // missing EcuType extra becomes 0 after the cast.
        if (!intent.HasExtra(ResourceText.GetString(855027))) {
            return null;
        }
        return new XmlLogParamRef {Name = intent.GetStringExtra(ResourceText.GetString(855027)), DisplayUnitString = intent.GetStringExtra(ResourceText.GetString(855009)), ReadMethod = intent.GetStringExtra(ResourceText.GetString(854986)), EcuType = (EcuType)intent.GetIntExtra(ResourceText.GetString(854974), 0)};
    }

    public static void PutParamRefExtras(Intent intent, XmlLogParamRef paramRef) {
        intent.PutExtra(ResourceText.GetString(854945), paramRef.Name);
        intent.PutExtra(ResourceText.GetString(854943), paramRef.DisplayUnitString);
        intent.PutExtra(ResourceText.GetString(854891), paramRef.ReadMethod);
        intent.PutExtra(ResourceText.GetString(854904), (int)paramRef.EcuType);
    }

    private bool IsIncluded(LogParam param) {
        switch (filterKind) {
            case ParamFilterKind.All:
                return true;
            case ParamFilterKind.AnalogOnly:
                return param is AnalogLogParam;
            case ParamFilterKind.DigitalOnly:
                return param is DigitalLogParam;
            default:
                // A filter value outside the three enum members, cast from the intent integer,
                // throws here during OnCreate.
                throw new Exception(ResourceText.GetString(854879));
        }
    }

    public ParameterSelectActivity() {
    }

    private bool MatchesParamRef(LogEntry2 entry) {
        // This needs paramRef to be non-null, and BuildParamList calls it only in that case.
        return paramRef.MatchesLogParam(entry.Parameter);
    }

    private static int CompareByName(Tuple<LogParam, EcuDefinition> first, Tuple<LogParam, EcuDefinition> second) {
        // The header in Item2 plays no part, and List.Sort is unstable, so entries with equal
        // names have no fixed order.
        return String.Compare(first.Item1.Name, second.Item1.Name, StringComparison.InvariantCulture);
    }

    /// <summary>
    /// These integer values are what the filter intent extra carries.
    /// </summary>
    public enum ParamFilterKind {
        All = 0,
        AnalogOnly = 1,
        DigitalOnly = 2,
    }
}
