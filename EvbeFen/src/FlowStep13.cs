/*
 * Defines an EcuProvider whose display name, summary and lookup key come from StringTable ids. Its
 * constructor registers eleven ECU profiles through AddEntry, in the order written.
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

internal class FlowStep13 : EcuProvider {
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(20330);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(20029);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(20012);
        }
    }

    /// <summary>
    /// None of these eleven profile types is registered by the other providers in this group. The
    /// suffixed variants E2, F2 and I2 are separate types from AuxProfileE, F and I.
    /// </summary>
    public FlowStep13() {
        AddEntry(new EcmProfileH());
        AddEntry(new TcmProfileB());
        AddEntry(new AbsProfileD());
        AddEntry(new AuxProfileG2());
        AddEntry(new AuxProfileL());
        AddEntry(new AuxProfileLowerResponseId());
        AddEntry(new AuxProfileK());
        AddEntry(new AuxProfileF2());
        AddEntry(new AuxProfileJ());
        AddEntry(new AuxProfileI2());
        AddEntry(new AuxProfileE2());
    }
}
