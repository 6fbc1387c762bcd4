using System.Collections.Generic;

/// <summary>
/// Every key and value is looked up at construction time, so one bad lookup stops the whole table
/// from being built.
/// </summary>
internal class ExtendedMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public ExtendedMap ()
	{
		// Keys must stay unique within this initializer, because Add throws on a duplicate. Adding
		// or removing a pair only means adding or removing one line here.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (330420), StringTable.GetString (330414) },
			{ StringTable.GetString (330440), StringTable.GetString (330434) },
			{ StringTable.GetString (330010), StringTable.GetString (330004) },
			{ StringTable.GetString (330030), StringTable.GetString (330024) },
			{ StringTable.GetString (330071), StringTable.GetString (330065) },
			{ StringTable.GetString (330082), StringTable.GetString (330140) },
			{ StringTable.GetString (330158), StringTable.GetString (330152) },
			{ StringTable.GetString (330185), StringTable.GetString (330179) },
			{ StringTable.GetString (330229), StringTable.GetString (330223) },
			{ StringTable.GetString (329790), StringTable.GetString (329784) },
			{ StringTable.GetString (329801), StringTable.GetString (329795) },
			{ StringTable.GetString (329831), StringTable.GetString (329825) },
			{ StringTable.GetString (329874), StringTable.GetString (329868) },
			{ StringTable.GetString (329914), StringTable.GetString (329908) },
			{ StringTable.GetString (329946), StringTable.GetString (329940) },
			{ StringTable.GetString (329981), StringTable.GetString (329975) },
			{ StringTable.GetString (329953), StringTable.GetString (331547) },
			{ StringTable.GetString (331523), StringTable.GetString (331581) },
			{ StringTable.GetString (331552), StringTable.GetString (331610) },
			{ StringTable.GetString (331638), StringTable.GetString (331632) },
			{ StringTable.GetString (331697), StringTable.GetString (331691) },
			{ StringTable.GetString (331755), StringTable.GetString (331749) },
			{ StringTable.GetString (331297), StringTable.GetString (331355) },
			{ StringTable.GetString (331384), StringTable.GetString (331378) },
		};
		// The table is merged only once it is complete. The entries field keeps this instance's
		// own copy of the pairs.
		MergeEntries (entries);
	}
}
