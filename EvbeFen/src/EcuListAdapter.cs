/*
 * Binds an array of entries to a list view, one row per entry: the row shows the entry's source
 * ECU type in upper case on a colored background, and the parameter name in dark red when its
 * origin is RaceRom, otherwise black. The static constructor sets the colors once.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.Logging;

class EcuListAdapter : BaseAdapter<LogEntry2> {

	private static readonly Color raceRomColor;

	private static readonly Color ecuColor;

	private static readonly Color tcmColor;

	private Context context;

	private LogEntry2[] entries;

	private int layoutResourceId;

	public EcuListAdapter(Context context, LogEntry2[] entries, int layoutResourceId) {
		this.context = context;
		this.entries = entries;
		this.layoutResourceId = layoutResourceId;
	}

	public override int Count {
		get {
			return entries.Length;
		}
	}

	public override LogEntry2 this[int position] {
		get {
			return entries[position];
		}
	}

	/// <summary>
	/// Every row reports id 0, so ids cannot tell rows apart.
	/// </summary>
	public override long GetItemId(int position) {
		return 0L;
	}

	public override View GetView(int position, View convertView, ViewGroup parent) {
		View view = convertView;
		// A recycled row is reused as is, so every text and color below is set again to clear
		// stale values.
		if (convertView == null) {
			view = LayoutInflater.FromContext(context).Inflate(layoutResourceId, null);
		}
		LogEntry2 entry = entries[position];
		TextView ecuText = view.FindViewById<TextView>(Resource.Id.paramEcuType);
		ecuText.Text = entry.Source.EcuType.ToString().ToUpper();
		ecuText.SetBackgroundColor(GetEcuColor(entry.Source.EcuType));
		TextView nameText = view.FindViewById<TextView>(Resource.Id.paramName);
		nameText.Text = entry.Parameter.Name;
		nameText.SetTextColor(entry.Parameter.Origin == ParamOrigin.RaceRom ? raceRomColor : Color.Black);
		return view;
	}

	private static Color GetEcuColor(EvbeFen.EcuType ecuType) {
		if (ecuType == EvbeFen.EcuType.Ecu) {
			return ecuColor;
		}
		if (ecuType == EvbeFen.EcuType.Tcm) {
			return tcmColor;
		}
		// Any ECU type other than Ecu or Tcm falls back to gray.
		return Color.Gray;
	}

	static EcuListAdapter() {
		raceRomColor = new Color(153, 0, 0);
		ecuColor = Color.Blue;
		tcmColor = Color.LightSalmon;
	}

}
