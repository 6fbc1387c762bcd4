/*
 * Extends the inherited provider with 13 more string pairs fetched by ResourceText.GetString
 * identifiers. The DtcDescProviderEcuSubaru constructor runs first and merges its 176 pairs. This
 * body then builds and merges its own dictionary, so these entries reach MergeEntries second.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs {
	internal class DtcDescProviderEcuSubaruBrz : DtcDescProviderEcuSubaru {
		private Dictionary<string, string> descriptions;

		public DtcDescProviderEcuSubaruBrz() {
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(ResourceText.GetString(301946), ResourceText.GetString(301936));
			dictionary.Add(ResourceText.GetString(301890), ResourceText.GetString(301880));
			dictionary.Add(ResourceText.GetString(301843), ResourceText.GetString(301833));
			dictionary.Add(ResourceText.GetString(301277), ResourceText.GetString(301267));
			dictionary.Add(ResourceText.GetString(301209), ResourceText.GetString(301215));
			dictionary.Add(ResourceText.GetString(301183), ResourceText.GetString(301173));
			dictionary.Add(ResourceText.GetString(301135), ResourceText.GetString(301125));
			dictionary.Add(ResourceText.GetString(301087), ResourceText.GetString(301077));
			dictionary.Add(ResourceText.GetString(301551), ResourceText.GetString(301541));
			dictionary.Add(ResourceText.GetString(301503), ResourceText.GetString(301493));
			dictionary.Add(ResourceText.GetString(301432), ResourceText.GetString(301438));
			dictionary.Add(ResourceText.GetString(301386), ResourceText.GetString(301376));
			dictionary.Add(ResourceText.GetString(301338), ResourceText.GetString(301328));
			descriptions = dictionary;
			// Whether a key here that also appears in the inherited set replaces the earlier text
			// depends on MergeEntries. A duplicate key within these 13 lines would throw in Add
			// instead.
			MergeEntries(descriptions);
		}
	}
}
