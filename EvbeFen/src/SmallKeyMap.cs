using System.Collections.Generic;

/// <summary>
/// A three-entry table, built and merged the same way as the other StringMapHolder tables.
/// </summary>
internal class SmallKeyMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public SmallKeyMap ()
	{
		// Keys must be distinct, or Add throws during construction.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (330749), StringTable.GetString (330743) },
			{ StringTable.GetString (330251), StringTable.GetString (330245) },
			{ StringTable.GetString (330325), StringTable.GetString (330319) },
		};
		MergeEntries (entries);
	}
}
