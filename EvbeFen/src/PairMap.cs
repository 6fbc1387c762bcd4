using System.Collections.Generic;

/// <summary>
/// A two-entry table that merges on construction.
/// </summary>
internal class PairMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public PairMap ()
	{
		// Keys must be distinct, or Add throws.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (330347), StringTable.GetString (330341) },
			{ StringTable.GetString (330389), StringTable.GetString (330383) },
		};
		MergeEntries (entries);
	}
}
