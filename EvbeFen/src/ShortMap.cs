using System.Collections.Generic;

/// <summary>
/// Several keys in this table map to the same value, so the mapping is many-to-one and cannot be
/// reversed safely.
/// </summary>
internal class ShortMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public ShortMap ()
	{
		// 360331 and 360398 both map to 360325, and 359955 and 360022 both map to 359949. Values
		// may repeat, but keys may not, because Add throws on a duplicate key.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (358537), StringTable.GetString (358531) },
			{ StringTable.GetString (358566), StringTable.GetString (358560) },
			{ StringTable.GetString (358650), StringTable.GetString (358644) },
			{ StringTable.GetString (360206), StringTable.GetString (360200) },
			{ StringTable.GetString (360247), StringTable.GetString (360241) },
			{ StringTable.GetString (360282), StringTable.GetString (360276) },
			{ StringTable.GetString (360305), StringTable.GetString (360299) },
			{ StringTable.GetString (360331), StringTable.GetString (360325) },
			{ StringTable.GetString (360398), StringTable.GetString (360325) },
			{ StringTable.GetString (360392), StringTable.GetString (360386) },
			{ StringTable.GetString (359955), StringTable.GetString (359949) },
			{ StringTable.GetString (360022), StringTable.GetString (359949) },
			{ StringTable.GetString (360016), StringTable.GetString (360010) },
			{ StringTable.GetString (360092), StringTable.GetString (360086) },
			{ StringTable.GetString (360106), StringTable.GetString (360100) },
			{ StringTable.GetString (360168), StringTable.GetString (360162) },
			{ StringTable.GetString (359731), StringTable.GetString (359725) },
			{ StringTable.GetString (359802), StringTable.GetString (359796) },
			{ StringTable.GetString (359818), StringTable.GetString (359812) },
			{ StringTable.GetString (359890), StringTable.GetString (359884) },
			{ StringTable.GetString (359917), StringTable.GetString (359911) },
			{ StringTable.GetString (359486), StringTable.GetString (359480) },
			{ StringTable.GetString (359502), StringTable.GetString (359496) },
			{ StringTable.GetString (359580), StringTable.GetString (359574) },
			{ StringTable.GetString (359592), StringTable.GetString (359586) },
			{ StringTable.GetString (359629), StringTable.GetString (359623) },
			{ StringTable.GetString (359669), StringTable.GetString (359663) },
			{ StringTable.GetString (353045), StringTable.GetString (353039) },
			{ StringTable.GetString (353029), StringTable.GetString (353087) },
			{ StringTable.GetString (353067), StringTable.GetString (353061) },
			{ StringTable.GetString (353107), StringTable.GetString (353101) },
			{ StringTable.GetString (353147), StringTable.GetString (353141) },
			{ StringTable.GetString (353123), StringTable.GetString (353181) },
			{ StringTable.GetString (353202), StringTable.GetString (353196) },
		};
		// Merges only once the full table has been built.
		MergeEntries (entries);
	}
}
