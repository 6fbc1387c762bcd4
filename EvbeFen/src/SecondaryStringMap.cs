/// <summary>
/// Does the same as PrimaryStringMap with seven id pairs: they fill a local dictionary, which is
/// stored in entries and then passed to the inherited MergeEntries.
/// </summary>
internal class SecondaryStringMap : PrimaryStringTable {
	private System.Collections.Generic.Dictionary<string, string> entries;
	/// <summary>
	/// Initializes object of the <see cref="SecondaryStringMap"/> class.
	/// </summary>
	public SecondaryStringMap() {
		System.Collections.Generic.Dictionary<string, string> map = new System.Collections.Generic.Dictionary<string, string>();
		// As in PrimaryStringMap, a repeated or null key text throws here and stops construction.
		map.Add(StringTable.GetString(376136), StringTable.GetString(376130));
		map.Add(StringTable.GetString(376218), StringTable.GetString(376212));
		map.Add(StringTable.GetString(376236), StringTable.GetString(376230));
		map.Add(StringTable.GetString(376318), StringTable.GetString(376312));
		map.Add(StringTable.GetString(375824), StringTable.GetString(375818));
		map.Add(StringTable.GetString(375861), StringTable.GetString(375855));
		map.Add(StringTable.GetString(375894), StringTable.GetString(375888));
		entries = map;
		MergeEntries(entries);
	}
}
