/*
 * Defines an EcuProvider whose display name, summary and lookup key are read from StringTable by
 * numeric id, and whose constructor registers four ECU profiles through AddEntry.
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

internal class FlowStep02 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(18687);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(20224);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(20305);
        }
    }

    /// <summary>
    /// The four entries match FlowStep01 except the first: EcmSecureProfile here,
    /// EcmStartsWithProfile there. Each construction makes new profile instances.
    /// </summary>
    public FlowStep02() {
        AddEntry(new EcmSecureProfile());
        AddEntry(new AbsEcuProfile());
        AddEntry(new AuxProfileE());
        AddEntry(new TcmBaseProfile());
    }
}
