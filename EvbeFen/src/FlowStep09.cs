/*
 * Defines an EcuProvider whose display name, summary and lookup key come from StringTable ids, and
 * whose constructor registers exactly one profile.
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

internal class FlowStep09 : EcuProvider
{
    public override string DisplayName {
        get {
            // Each read calls StringTable.GetString again, because nothing in this class caches
            // the returned text.
            return StringTable.GetString(45946);
        }
    }

    public override string Summary {
        get {
            return StringTable.GetString(46017);
        }
    }

    public override string LookupKey {
        get {
            return StringTable.GetString(46053);
        }
    }

    /// <summary>
    /// EcmPrimaryProfile is the only entry. No other provider in this group registers it.
    /// </summary>
    public FlowStep09() {
        AddEntry(new EcmPrimaryProfile());
    }
}
