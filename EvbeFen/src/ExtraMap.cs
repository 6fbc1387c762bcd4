using System.Collections.Generic;

/// <summary>
/// This is the largest table. All of its lookups run in the constructor, so creating it costs one
/// StringTable call per key and one per value.
/// </summary>
internal class ExtraMap : StringMapHolder {
	private Dictionary<string, string> entries;

	public ExtraMap ()
	{
		// Each key must appear only once. The initializer calls Add, and a repeated key throws
		// ArgumentException, so the object is never constructed and nothing is merged. The order
		// of the lines has no effect on lookups, because a Dictionary does not look pairs up by
		// position. The values do not have to be unique, since Add checks only the keys. When
		// adding a pair, look up both the key and the value through StringTable so this table
		// keeps the same form as the others.
		entries = new Dictionary<string, string> {
			{ StringTable.GetString (331420), StringTable.GetString (331414) },
			{ StringTable.GetString (331427), StringTable.GetString (331485) },
			{ StringTable.GetString (331467), StringTable.GetString (331461) },
			{ StringTable.GetString (331026), StringTable.GetString (331020) },
			{ StringTable.GetString (331101), StringTable.GetString (331095) },
			{ StringTable.GetString (331144), StringTable.GetString (331138) },
			{ StringTable.GetString (331250), StringTable.GetString (331244) },
			{ StringTable.GetString (330845), StringTable.GetString (330839) },
			{ StringTable.GetString (330887), StringTable.GetString (330881) },
			{ StringTable.GetString (330997), StringTable.GetString (330991) },
			{ StringTable.GetString (357132), StringTable.GetString (357126) },
			{ StringTable.GetString (357156), StringTable.GetString (357214) },
			{ StringTable.GetString (357243), StringTable.GetString (357237) },
			{ StringTable.GetString (357267), StringTable.GetString (357261) },
			{ StringTable.GetString (357290), StringTable.GetString (357284) },
			{ StringTable.GetString (357352), StringTable.GetString (357346) },
			{ StringTable.GetString (356901), StringTable.GetString (356959) },
			{ StringTable.GetString (356968), StringTable.GetString (356962) },
			{ StringTable.GetString (357044), StringTable.GetString (357038) },
			{ StringTable.GetString (357111), StringTable.GetString (357105) },
			{ StringTable.GetString (356661), StringTable.GetString (356655) },
			{ StringTable.GetString (356722), StringTable.GetString (356716) },
			{ StringTable.GetString (356789), StringTable.GetString (356783) },
			{ StringTable.GetString (356801), StringTable.GetString (356859) },
			{ StringTable.GetString (356356), StringTable.GetString (356414) },
			{ StringTable.GetString (356418), StringTable.GetString (356476) },
			{ StringTable.GetString (356543), StringTable.GetString (356537) },
			{ StringTable.GetString (356546), StringTable.GetString (356604) },
			{ StringTable.GetString (358158), StringTable.GetString (358152) },
			{ StringTable.GetString (358225), StringTable.GetString (358219) },
			{ StringTable.GetString (358287), StringTable.GetString (358281) },
			{ StringTable.GetString (358348), StringTable.GetString (358342) },
			{ StringTable.GetString (357903), StringTable.GetString (357897) },
			{ StringTable.GetString (357979), StringTable.GetString (357973) },
			{ StringTable.GetString (358046), StringTable.GetString (358040) },
			{ StringTable.GetString (358079), StringTable.GetString (358073) },
			{ StringTable.GetString (358048), StringTable.GetString (358106) },
			{ StringTable.GetString (358081), StringTable.GetString (358139) },
			{ StringTable.GetString (358114), StringTable.GetString (357660) },
			{ StringTable.GetString (357678), StringTable.GetString (357672) },
			{ StringTable.GetString (357754), StringTable.GetString (357748) },
			{ StringTable.GetString (357781), StringTable.GetString (357775) },
			{ StringTable.GetString (357807), StringTable.GetString (357801) },
			{ StringTable.GetString (357828), StringTable.GetString (357886) },
			{ StringTable.GetString (357404), StringTable.GetString (357398) },
			{ StringTable.GetString (357425), StringTable.GetString (357419) },
			{ StringTable.GetString (357449), StringTable.GetString (357443) },
			{ StringTable.GetString (357482), StringTable.GetString (357476) },
			{ StringTable.GetString (357507), StringTable.GetString (357565) },
			{ StringTable.GetString (357595), StringTable.GetString (357589) },
			{ StringTable.GetString (357610), StringTable.GetString (357604) },
			{ StringTable.GetString (359171), StringTable.GetString (359229) },
			{ StringTable.GetString (359259), StringTable.GetString (359253) },
			{ StringTable.GetString (359274), StringTable.GetString (359268) },
			{ StringTable.GetString (359299), StringTable.GetString (359357) },
			{ StringTable.GetString (359387), StringTable.GetString (359381) },
			{ StringTable.GetString (359402), StringTable.GetString (359396) },
			{ StringTable.GetString (358969), StringTable.GetString (358963) },
			{ StringTable.GetString (358984), StringTable.GetString (358978) },
			{ StringTable.GetString (359063), StringTable.GetString (359057) },
			{ StringTable.GetString (359088), StringTable.GetString (359082) },
			{ StringTable.GetString (359114), StringTable.GetString (359108) },
			{ StringTable.GetString (358659), StringTable.GetString (358717) },
			{ StringTable.GetString (358742), StringTable.GetString (358736) },
			{ StringTable.GetString (358761), StringTable.GetString (358755) },
			{ StringTable.GetString (358837), StringTable.GetString (358831) },
			{ StringTable.GetString (358816), StringTable.GetString (358874) },
			{ StringTable.GetString (358859), StringTable.GetString (358853) },
			{ StringTable.GetString (358902), StringTable.GetString (358896) },
			{ StringTable.GetString (358881), StringTable.GetString (358427) },
			{ StringTable.GetString (358412), StringTable.GetString (358406) },
			{ StringTable.GetString (358455), StringTable.GetString (358449) },
			{ StringTable.GetString (358494), StringTable.GetString (358488) },
			{ StringTable.GetString (358472), StringTable.GetString (358466) },
		};
		// Called after the initializer finishes, so MergeEntries always receives every pair at
		// once and never a partly built table.
		MergeEntries (entries);
	}
}
