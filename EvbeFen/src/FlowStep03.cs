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

internal class FlowStep03 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(20294);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(20345);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(20389);
        }
    }

    /// <summary>
    /// The seven entries match FlowStep04 except the first: EcmFlashProfileB here, EcmFlashProfileA
    /// there. TcmBaseProfile, which FlowStep01 and FlowStep02 also use, comes second.
    /// </summary>
    public FlowStep03() {
        AddEntry(new EcmFlashProfileB());
        AddEntry(new TcmBaseProfile());
        AddEntry(new AuxEcuProfile2());
        AddEntry(new AbsEcuProfile3());
        AddEntry(new AuxAltEcuProfile());
        AddEntry(new AuxThirdEcuProfile());
        AddEntry(new AuxFourthEcuProfile());
    }
}
