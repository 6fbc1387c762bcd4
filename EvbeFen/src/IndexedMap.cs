using System.Collections.Generic;

/// <summary>
/// Three keys here share a single value, so the pairs cannot be turned into a reverse lookup
/// without losing entries.
/// </summary>
internal class IndexedMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public IndexedMap ()
	{
		// 352795, 352776 and 352770 all map to 352789. Repeated values are fine, but a repeated
		// key throws from Add.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (353247), StringTable.GetString (353241) },
			{ StringTable.GetString (353225), StringTable.GetString (353219) },
			{ StringTable.GetString (353269), StringTable.GetString (353263) },
			{ StringTable.GetString (352795), StringTable.GetString (352789) },
			{ StringTable.GetString (352776), StringTable.GetString (352789) },
			{ StringTable.GetString (352770), StringTable.GetString (352789) },
			{ StringTable.GetString (352828), StringTable.GetString (352822) },
			{ StringTable.GetString (352874), StringTable.GetString (352868) },
			{ StringTable.GetString (352966), StringTable.GetString (352960) },
			{ StringTable.GetString (352557), StringTable.GetString (352551) },
			{ StringTable.GetString (352630), StringTable.GetString (352624) },
			{ StringTable.GetString (352713), StringTable.GetString (352707) },
			{ StringTable.GetString (352269), StringTable.GetString (352263) },
			{ StringTable.GetString (352437), StringTable.GetString (352431) },
		};
		// Runs only if every lookup and Add above succeeded.
		MergeEntries (entries);
	}

	/// <summary>
	/// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
	/// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
	/// </summary>
	internal static int MapCodeToIndex(int code)
	{
	    switch (code)
	    {
	        case 62: return -8;
	        case 70: return -12;
	        case 73: return 5;
	        case 85: return 25;
	        default: return -1;
	    }
	}
}
