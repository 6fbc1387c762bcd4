/*
 * Defines an EcuProvider whose display name, summary and lookup key come from StringTable ids, and
 * whose constructor registers three profiles through AddEntry.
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

internal class FlowStep11 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(18733);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(18765);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(18446);
        }
    }

    /// <summary>
    /// The entries match FlowStep12 except the first: AbsProfileA here, AbsProfileB there.
    /// TcmProfileA2 and AbsProfileC follow in both.
    /// </summary>
    public FlowStep11() {
        AddEntry(new AbsProfileA());
        AddEntry(new TcmProfileA2());
        AddEntry(new AbsProfileC());
    }
}
