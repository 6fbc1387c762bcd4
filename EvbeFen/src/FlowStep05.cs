/*
 * Defines an EcuProvider whose display name, summary and lookup key come from StringTable ids. Its
 * constructor registers twelve ECU profiles through AddEntry, in the order written.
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

internal class FlowStep05 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(20169);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(20203);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(19918);
        }
    }

    /// <summary>
    /// The entries match FlowStep06 and FlowStep07 except the first: EcmProfileC here. The
    /// auxiliary profiles run A, B, C, D, E, H, F, I, so H is added before F.
    /// </summary>
    public FlowStep05() {
        AddEntry(new EcmProfileC());
        AddEntry(new TcmProfileA());
        AddEntry(new AuxModuleProfile());
        AddEntry(new AbsEcuProfile());
        AddEntry(new AuxProfileA());
        AddEntry(new AuxProfileB());
        AddEntry(new AuxProfileC());
        AddEntry(new AuxProfileD());
        AddEntry(new AuxProfileE());
        AddEntry(new AuxProfileH());
        AddEntry(new AuxProfileF());
        AddEntry(new AuxProfileI());
    }
}
