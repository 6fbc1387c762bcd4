/*
 * Builds a table of string pairs and hands it to the inherited MergeEntries call. The constructor
 * fills a new string-to-string dictionary with 176 pairs. Each key and each value is fetched from
 * ResourceText.GetString by an integer identifier. It then stores the table in the private
 * descriptions field and merges it. Because all of this runs in the constructor, every new
 * instance repeats all 352 lookups. A subclass such as DtcDescProviderEcuSubaruBrz gets these
 * pairs merged before its own, because C# runs this constructor before the subclass body.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs {
	/// <summary>
	/// The class declares only a field and a constructor, so all it contributes is the one
	/// MergeEntries call at the end of construction. Changing which pairs this provider supplies
	/// means editing the Add list below, not overriding anything.
	/// </summary>
	internal class DtcDescProviderEcuSubaru : DtcDescProviderEcu {
		/// <summary>
		/// Holds this class's own dictionary once construction succeeds. Being private, it is a
		/// separate field from the same-named one in DtcDescProviderEcuSubaruBrz, so neither
		/// class's table replaces the other's.
		/// </summary>
		private Dictionary<string, string> descriptions;

		/// <summary>
		/// The DtcDescProviderEcu constructor runs implicitly before this body. Whatever it sets up
		/// is already in place when MergeEntries is reached on the last line.
		/// </summary>
		public DtcDescProviderEcuSubaru() {
			// The table is filled in a local variable and assigned to the field only after every
			// Add has returned. If any Add throws, the exception leaves the constructor and the
			// field is never given a half-filled table.
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Each line is one pair: the first GetString result becomes the key and the second
			// becomes its text. Dictionary.Add throws ArgumentException when a key is already
			// present and ArgumentNullException when a key is null. So every key identifier in
			// this list must resolve to a distinct, non-null string, or construction of the
			// provider fails.
			dictionary.Add(ResourceText.GetString(291977), ResourceText.GetString(291983));
			dictionary.Add(ResourceText.GetString(291945), ResourceText.GetString(291951));
			dictionary.Add(ResourceText.GetString(291913), ResourceText.GetString(291919));
			// Only keys are checked by Add; values are stored as returned, so a repeated or empty
			// text is accepted without error.
			dictionary.Add(ResourceText.GetString(291858), ResourceText.GetString(291848));
			dictionary.Add(ResourceText.GetString(292318), ResourceText.GetString(292308));
			dictionary.Add(ResourceText.GetString(292251), ResourceText.GetString(292241));
			dictionary.Add(ResourceText.GetString(292199), ResourceText.GetString(292189));
			dictionary.Add(ResourceText.GetString(292136), ResourceText.GetString(292142));
			dictionary.Add(ResourceText.GetString(293628), ResourceText.GetString(293618));
			dictionary.Add(ResourceText.GetString(293569), ResourceText.GetString(293575));
			dictionary.Add(ResourceText.GetString(293525), ResourceText.GetString(293515));
			dictionary.Add(ResourceText.GetString(293460), ResourceText.GetString(293450));
			dictionary.Add(ResourceText.GetString(293398), ResourceText.GetString(293388));
			dictionary.Add(ResourceText.GetString(293833), ResourceText.GetString(293839));
			dictionary.Add(ResourceText.GetString(293771), ResourceText.GetString(293761));
			dictionary.Add(ResourceText.GetString(293715), ResourceText.GetString(293705));
			dictionary.Add(ResourceText.GetString(293653), ResourceText.GetString(293643));
			dictionary.Add(ResourceText.GetString(293078), ResourceText.GetString(293068));
			dictionary.Add(ResourceText.GetString(293010), ResourceText.GetString(293000));
			dictionary.Add(ResourceText.GetString(292957), ResourceText.GetString(292947));
			dictionary.Add(ResourceText.GetString(292908), ResourceText.GetString(292898));
			dictionary.Add(ResourceText.GetString(293374), ResourceText.GetString(293364));
			dictionary.Add(ResourceText.GetString(293334), ResourceText.GetString(293324));
			dictionary.Add(ResourceText.GetString(293273), ResourceText.GetString(293279));
			dictionary.Add(ResourceText.GetString(293227), ResourceText.GetString(293217));
			dictionary.Add(ResourceText.GetString(293182), ResourceText.GetString(293172));
			dictionary.Add(ResourceText.GetString(293134), ResourceText.GetString(293124));
			dictionary.Add(ResourceText.GetString(294595), ResourceText.GetString(294585));
			dictionary.Add(ResourceText.GetString(294544), ResourceText.GetString(294550));
			dictionary.Add(ResourceText.GetString(294485), ResourceText.GetString(294475));
			dictionary.Add(ResourceText.GetString(294413), ResourceText.GetString(294403));
			dictionary.Add(ResourceText.GetString(294840), ResourceText.GetString(294846));
			dictionary.Add(ResourceText.GetString(294798), ResourceText.GetString(294788));
			dictionary.Add(ResourceText.GetString(294743), ResourceText.GetString(294733));
			dictionary.Add(ResourceText.GetString(294678), ResourceText.GetString(294668));
			dictionary.Add(ResourceText.GetString(294102), ResourceText.GetString(294092));
			dictionary.Add(ResourceText.GetString(294025), ResourceText.GetString(294031));
			dictionary.Add(ResourceText.GetString(293961), ResourceText.GetString(293967));
			dictionary.Add(ResourceText.GetString(293896), ResourceText.GetString(293902));
			dictionary.Add(ResourceText.GetString(294388), ResourceText.GetString(294378));
			dictionary.Add(ResourceText.GetString(294345), ResourceText.GetString(294351));
			dictionary.Add(ResourceText.GetString(294322), ResourceText.GetString(294312));
			dictionary.Add(ResourceText.GetString(294274), ResourceText.GetString(294264));
			dictionary.Add(ResourceText.GetString(294229), ResourceText.GetString(294219));
			dictionary.Add(ResourceText.GetString(294152), ResourceText.GetString(294158));
			// The identifiers in this list do not run in ascending order, and blocks from
			// different ranges follow one another. Lookups by key do not depend on insertion
			// order, so a new pair can be appended anywhere in the list as long as its key is new.
			dictionary.Add(ResourceText.GetString(287438), ResourceText.GetString(287428));
			dictionary.Add(ResourceText.GetString(287365), ResourceText.GetString(287355));
			dictionary.Add(ResourceText.GetString(287291), ResourceText.GetString(287281));
			dictionary.Add(ResourceText.GetString(287250), ResourceText.GetString(287240));
			dictionary.Add(ResourceText.GetString(287723), ResourceText.GetString(287713));
			dictionary.Add(ResourceText.GetString(287649), ResourceText.GetString(287655));
			dictionary.Add(ResourceText.GetString(287591), ResourceText.GetString(287581));
			dictionary.Add(ResourceText.GetString(287529), ResourceText.GetString(287535));
			dictionary.Add(ResourceText.GetString(286970), ResourceText.GetString(286960));
			dictionary.Add(ResourceText.GetString(286924), ResourceText.GetString(286914));
			dictionary.Add(ResourceText.GetString(286865), ResourceText.GetString(286871));
			dictionary.Add(ResourceText.GetString(286833), ResourceText.GetString(286839));
			dictionary.Add(ResourceText.GetString(286791), ResourceText.GetString(286781));
			dictionary.Add(ResourceText.GetString(286722), ResourceText.GetString(287224));
			dictionary.Add(ResourceText.GetString(287168), ResourceText.GetString(287174));
			dictionary.Add(ResourceText.GetString(287119), ResourceText.GetString(287109));
			// This value identifier is reused by the entry keyed by identifier 290003 further
			// down. Both keys therefore resolve to the same text, and changing the resource behind
			// it changes both.
			dictionary.Add(ResourceText.GetString(287053), ResourceText.GetString(287043));
			dictionary.Add(ResourceText.GetString(287004), ResourceText.GetString(286994));
			dictionary.Add(ResourceText.GetString(288495), ResourceText.GetString(288485));
			dictionary.Add(ResourceText.GetString(288447), ResourceText.GetString(288437));
			dictionary.Add(ResourceText.GetString(288379), ResourceText.GetString(288369));
			dictionary.Add(ResourceText.GetString(288343), ResourceText.GetString(288333));
			dictionary.Add(ResourceText.GetString(288301), ResourceText.GetString(288291));
			dictionary.Add(ResourceText.GetString(288744), ResourceText.GetString(288750));
			dictionary.Add(ResourceText.GetString(288694), ResourceText.GetString(288684));
			dictionary.Add(ResourceText.GetString(288635), ResourceText.GetString(288625));
			dictionary.Add(ResourceText.GetString(288586), ResourceText.GetString(288576));
			dictionary.Add(ResourceText.GetString(288540), ResourceText.GetString(288530));
			dictionary.Add(ResourceText.GetString(287973), ResourceText.GetString(287963));
			dictionary.Add(ResourceText.GetString(287919), ResourceText.GetString(287909));
			dictionary.Add(ResourceText.GetString(287865), ResourceText.GetString(287871));
			// This value identifier is the same as on the previous line, so the two keys map to
			// one text. Add accepts the repeated value, because only a repeated key is rejected.
			dictionary.Add(ResourceText.GetString(287821), ResourceText.GetString(287871));
			dictionary.Add(ResourceText.GetString(287811), ResourceText.GetString(287801));
			dictionary.Add(ResourceText.GetString(287745), ResourceText.GetString(287751));
			dictionary.Add(ResourceText.GetString(288206), ResourceText.GetString(288196));
			dictionary.Add(ResourceText.GetString(288146), ResourceText.GetString(288136));
			dictionary.Add(ResourceText.GetString(288089), ResourceText.GetString(288095));
			dictionary.Add(ResourceText.GetString(288061), ResourceText.GetString(288051));
			dictionary.Add(ResourceText.GetString(288018), ResourceText.GetString(288008));
			dictionary.Add(ResourceText.GetString(289490), ResourceText.GetString(289480));
			dictionary.Add(ResourceText.GetString(289431), ResourceText.GetString(289421));
			dictionary.Add(ResourceText.GetString(289355), ResourceText.GetString(289345));
			dictionary.Add(ResourceText.GetString(289292), ResourceText.GetString(289282));
			dictionary.Add(ResourceText.GetString(289728), ResourceText.GetString(289734));
			dictionary.Add(ResourceText.GetString(289669), ResourceText.GetString(289659));
			dictionary.Add(ResourceText.GetString(289593), ResourceText.GetString(289599));
			dictionary.Add(ResourceText.GetString(289018), ResourceText.GetString(289008));
			dictionary.Add(ResourceText.GetString(288958), ResourceText.GetString(288948));
			dictionary.Add(ResourceText.GetString(288896), ResourceText.GetString(288902));
			dictionary.Add(ResourceText.GetString(288837), ResourceText.GetString(288827));
			dictionary.Add(ResourceText.GetString(289273), ResourceText.GetString(289279));
			dictionary.Add(ResourceText.GetString(289210), ResourceText.GetString(289200));
			dictionary.Add(ResourceText.GetString(289150), ResourceText.GetString(289140));
			dictionary.Add(ResourceText.GetString(289075), ResourceText.GetString(289065));
			dictionary.Add(ResourceText.GetString(290551), ResourceText.GetString(290541));
			dictionary.Add(ResourceText.GetString(290472), ResourceText.GetString(290478));
			dictionary.Add(ResourceText.GetString(290412), ResourceText.GetString(290402));
			dictionary.Add(ResourceText.GetString(290373), ResourceText.GetString(290363));
			dictionary.Add(ResourceText.GetString(290333), ResourceText.GetString(290323));
			dictionary.Add(ResourceText.GetString(290802), ResourceText.GetString(290792));
			dictionary.Add(ResourceText.GetString(290738), ResourceText.GetString(290728));
			dictionary.Add(ResourceText.GetString(290701), ResourceText.GetString(290691));
			dictionary.Add(ResourceText.GetString(290658), ResourceText.GetString(290648));
			dictionary.Add(ResourceText.GetString(290587), ResourceText.GetString(290577));
			// The value identifier is taken from the entry keyed by identifier 287053 above,
			// giving this key the same text as that one.
			dictionary.Add(ResourceText.GetString(290003), ResourceText.GetString(287043));
			dictionary.Add(ResourceText.GetString(289993), ResourceText.GetString(289999));
			dictionary.Add(ResourceText.GetString(289969), ResourceText.GetString(289975));
			dictionary.Add(ResourceText.GetString(289931), ResourceText.GetString(289921));
			dictionary.Add(ResourceText.GetString(289913), ResourceText.GetString(289919));
			dictionary.Add(ResourceText.GetString(289884), ResourceText.GetString(289874));
			dictionary.Add(ResourceText.GetString(289825), ResourceText.GetString(289831));
			dictionary.Add(ResourceText.GetString(289799), ResourceText.GetString(290301));
			dictionary.Add(ResourceText.GetString(290279), ResourceText.GetString(290269));
			dictionary.Add(ResourceText.GetString(290247), ResourceText.GetString(290237));
			dictionary.Add(ResourceText.GetString(290215), ResourceText.GetString(290205));
			dictionary.Add(ResourceText.GetString(290173), ResourceText.GetString(290163));
			dictionary.Add(ResourceText.GetString(290117), ResourceText.GetString(290107));
			dictionary.Add(ResourceText.GetString(290058), ResourceText.GetString(290048));
			// A new identifier range starts here. Nothing in this constructor groups or sorts the
			// pairs, so the range boundaries have no effect on the resulting table.
			dictionary.Add(ResourceText.GetString(299733), ResourceText.GetString(299723));
			dictionary.Add(ResourceText.GetString(299681), ResourceText.GetString(299687));
			dictionary.Add(ResourceText.GetString(299637), ResourceText.GetString(299627));
			dictionary.Add(ResourceText.GetString(299591), ResourceText.GetString(299581));
			dictionary.Add(ResourceText.GetString(299528), ResourceText.GetString(299534));
			dictionary.Add(ResourceText.GetString(300013), ResourceText.GetString(300003));
			dictionary.Add(ResourceText.GetString(299969), ResourceText.GetString(299975));
			dictionary.Add(ResourceText.GetString(299936), ResourceText.GetString(299942));
			dictionary.Add(ResourceText.GetString(299902), ResourceText.GetString(299892));
			dictionary.Add(ResourceText.GetString(299886), ResourceText.GetString(299876));
			dictionary.Add(ResourceText.GetString(299837), ResourceText.GetString(299827));
			dictionary.Add(ResourceText.GetString(299250), ResourceText.GetString(299240));
			dictionary.Add(ResourceText.GetString(299178), ResourceText.GetString(299168));
			dictionary.Add(ResourceText.GetString(299135), ResourceText.GetString(299125));
			dictionary.Add(ResourceText.GetString(299064), ResourceText.GetString(299070));
			// As on every line, the key and value identifiers are independent arguments, so the
			// value need not come from an identifier near the key's.
			dictionary.Add(ResourceText.GetString(299014), ResourceText.GetString(299516));
			dictionary.Add(ResourceText.GetString(299463), ResourceText.GetString(299453));
			dictionary.Add(ResourceText.GetString(299415), ResourceText.GetString(299405));
			dictionary.Add(ResourceText.GetString(299366), ResourceText.GetString(299356));
			// The value identifier repeats the one on the line above, so both keys resolve to the
			// same text. Editing either line's value identifier separates them.
			dictionary.Add(ResourceText.GetString(299304), ResourceText.GetString(299356));
			// The key identifier here sits between the two keys above but is a separate GetString
			// call. If it resolved to the same string as either of them, Add would throw at this
			// line.
			dictionary.Add(ResourceText.GetString(299310), ResourceText.GetString(299300));
			dictionary.Add(ResourceText.GetString(300768), ResourceText.GetString(300774));
			dictionary.Add(ResourceText.GetString(300714), ResourceText.GetString(300704));
			dictionary.Add(ResourceText.GetString(300660), ResourceText.GetString(300650));
			dictionary.Add(ResourceText.GetString(300600), ResourceText.GetString(300606));
			dictionary.Add(ResourceText.GetString(300565), ResourceText.GetString(300555));
			dictionary.Add(ResourceText.GetString(301025), ResourceText.GetString(301031));
			dictionary.Add(ResourceText.GetString(300994), ResourceText.GetString(300984));
			dictionary.Add(ResourceText.GetString(300962), ResourceText.GetString(300952));
			dictionary.Add(ResourceText.GetString(300920), ResourceText.GetString(300926));
			dictionary.Add(ResourceText.GetString(300884), ResourceText.GetString(300874));
			dictionary.Add(ResourceText.GetString(300826), ResourceText.GetString(300816));
			dictionary.Add(ResourceText.GetString(300264), ResourceText.GetString(300270));
			dictionary.Add(ResourceText.GetString(300217), ResourceText.GetString(300223));
			dictionary.Add(ResourceText.GetString(300188), ResourceText.GetString(300178));
			dictionary.Add(ResourceText.GetString(300130), ResourceText.GetString(300120));
			dictionary.Add(ResourceText.GetString(300093), ResourceText.GetString(300083));
			dictionary.Add(ResourceText.GetString(300041), ResourceText.GetString(300047));
			dictionary.Add(ResourceText.GetString(300530), ResourceText.GetString(300520));
			dictionary.Add(ResourceText.GetString(300514), ResourceText.GetString(300504));
			dictionary.Add(ResourceText.GetString(300469), ResourceText.GetString(300459));
			dictionary.Add(ResourceText.GetString(300412), ResourceText.GetString(300402));
			dictionary.Add(ResourceText.GetString(300359), ResourceText.GetString(300349));
			// Pairs are added one at a time in list order. If an earlier line throws, later lines
			// such as this one are never reached, and the exception reports only the first failing
			// key.
			dictionary.Add(ResourceText.GetString(300302), ResourceText.GetString(300292));
			dictionary.Add(ResourceText.GetString(301769), ResourceText.GetString(301775));
			dictionary.Add(ResourceText.GetString(301712), ResourceText.GetString(301718));
			dictionary.Add(ResourceText.GetString(301685), ResourceText.GetString(301675));
			dictionary.Add(ResourceText.GetString(301641), ResourceText.GetString(301647));
			dictionary.Add(ResourceText.GetString(301611), ResourceText.GetString(301601));
			dictionary.Add(ResourceText.GetString(301580), ResourceText.GetString(301570));
			dictionary.Add(ResourceText.GetString(302055), ResourceText.GetString(302045));
			dictionary.Add(ResourceText.GetString(302010), ResourceText.GetString(302000));
			// This is the last pair. A new entry can be added after it, as long as its key
			// identifier does not resolve to a string already used as a key above.
			dictionary.Add(ResourceText.GetString(301981), ResourceText.GetString(301971));
			// The field is assigned before the merge, so it and the merged entries refer to the
			// same dictionary instance. Any later change made through the field affects that
			// shared object.
			descriptions = dictionary;
			// Passes the whole table to the inherited merge. What happens when a key already
			// exists in the merged set is decided inside MergeEntries, not here. When this
			// constructor runs as part of DtcDescProviderEcuSubaruBrz, this call happens before
			// that class merges its own pairs.
			MergeEntries(descriptions);
		}
	}
}
