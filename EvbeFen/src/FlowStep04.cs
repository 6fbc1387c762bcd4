/*
 * Defines an EcuProvider whose display name, summary and lookup key come from StringTable ids. Its
 * constructor registers seven ECU profiles, in the order written, through AddEntry.
 */
using System.Text;
using Newtonsoft.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android;
using System.Timers;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;

internal class FlowStep04 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(19979);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(20061);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(20089);
        }
    }

    /// <summary>
    /// The seven entries match FlowStep03 except the first: EcmFlashProfileA here, EcmFlashProfileB
    /// there. Each construction makes new profile instances.
    /// </summary>
    public FlowStep04() {
        AddEntry(new EcmFlashProfileA());
        AddEntry(new TcmBaseProfile());
        AddEntry(new AuxEcuProfile2());
        AddEntry(new AbsEcuProfile3());
        AddEntry(new AuxAltEcuProfile());
        AddEntry(new AuxThirdEcuProfile());
        AddEntry(new AuxFourthEcuProfile());
    }
}
