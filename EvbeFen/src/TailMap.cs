using System.Collections.Generic;

/// <summary>
/// A table built and merged in the constructor. Every key and value is fetched from StringTable
/// when the instance is created.
/// </summary>
internal class TailMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public TailMap ()
	{
		// Keys must be distinct, because the initializer calls Add and a duplicate key throws
		// ArgumentException before MergeEntries is reached.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (352456), StringTable.GetString (352450) },
			{ StringTable.GetString (352487), StringTable.GetString (352481) },
			{ StringTable.GetString (354055), StringTable.GetString (354049) },
			{ StringTable.GetString (354087), StringTable.GetString (354081) },
			{ StringTable.GetString (354119), StringTable.GetString (354113) },
			{ StringTable.GetString (354179), StringTable.GetString (354237) },
			{ StringTable.GetString (354303), StringTable.GetString (354297) },
			{ StringTable.GetString (353852), StringTable.GetString (353846) },
			{ StringTable.GetString (353913), StringTable.GetString (353907) },
			{ StringTable.GetString (353952), StringTable.GetString (354010) },
			{ StringTable.GetString (353543), StringTable.GetString (353537) },
			{ StringTable.GetString (353647), StringTable.GetString (353641) },
			{ StringTable.GetString (353751), StringTable.GetString (353745) },
			{ StringTable.GetString (353790), StringTable.GetString (353784) },
			{ StringTable.GetString (353765), StringTable.GetString (353311) },
			{ StringTable.GetString (353293), StringTable.GetString (353287) },
		};
		// Receives the complete table. Nothing is merged if construction failed above.
		MergeEntries (entries);
	}
}
