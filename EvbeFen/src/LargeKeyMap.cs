using System.Collections.Generic;

/// <summary>
/// Fills its table from StringTable when constructed and hands it to MergeEntries, so StringTable
/// must already be readable before any instance is made.
/// </summary>
internal class LargeKeyMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public LargeKeyMap ()
	{
		// The collection initializer calls Add for each pair, so two identical keys throw
		// ArgumentException here. Two keys share one value (328826), which is allowed.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (329154), StringTable.GetString (329212) },
			{ StringTable.GetString (329191), StringTable.GetString (329185) },
			{ StringTable.GetString (328737), StringTable.GetString (328795) },
			{ StringTable.GetString (328768), StringTable.GetString (328826) },
			{ StringTable.GetString (328832), StringTable.GetString (328890) },
			{ StringTable.GetString (328868), StringTable.GetString (328826) },
			{ StringTable.GetString (328926), StringTable.GetString (328920) },
			{ StringTable.GetString (328936), StringTable.GetString (328930) },
			{ StringTable.GetString (330545), StringTable.GetString (330539) },
			{ StringTable.GetString (330575), StringTable.GetString (330569) },
			{ StringTable.GetString (330604), StringTable.GetString (330598) },
			{ StringTable.GetString (330679), StringTable.GetString (330673) },
			{ StringTable.GetString (330708), StringTable.GetString (330702) },
		};
		// Runs only after every lookup has succeeded, so a failed lookup merges nothing.
		MergeEntries (entries);
	}
}
