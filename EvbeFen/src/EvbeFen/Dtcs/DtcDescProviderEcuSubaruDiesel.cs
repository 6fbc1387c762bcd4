/*
 * Builds a fixed table of 111 string pairs and hands it to the inherited MergeEntries once, inside
 * the constructor. Each key and each value is read from ResourceText.GetString by an integer id.
 * The base class constructor runs before the table is built, so any state it prepares already
 * exists when MergeEntries receives the table. The finished table stays in a private field that
 * nothing else in this class reads or writes. After construction the object therefore adds no
 * behaviour of its own beyond what its base class does with the merged pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvbeFen.Dtcs
{
    /// <summary>
    /// Adds one field and a constructor and nothing else, so an instance differs from a plain
    /// DtcDescProviderEcuSubaru only in the extra pairs passed to MergeEntries while it is being
    /// built. Each construction makes a new Dictionary and 222 GetString calls, one per key and one
    /// per value. The table is an instance field, so nothing is shared between instances and every
    /// new object pays that cost again.
    /// </summary>
    class DtcDescProviderEcuSubaruDiesel : DtcDescProviderEcuSubaru
    {
        /// <summary>
        /// Assigned once in the constructor and not reassigned or changed anywhere in this class.
        /// As a Dictionary of String to String it uses the default string comparer, which is
        /// ordinal and case-sensitive, so two keys that differ only in letter case are kept as
        /// separate entries.
        /// </summary>
        private Dictionary<String, String> dtcToDescriptionMap;

        /// <summary>
        /// The explicit base() call runs the parameterless DtcDescProviderEcuSubaru constructor
        /// before this body. The merge at the end therefore works on an already constructed base
        /// object. Any exception thrown by GetString or by building the table leaves the
        /// constructor, and no instance is produced.
        /// </summary>
        public DtcDescProviderEcuSubaruDiesel() : base()
        {
            // The collection initializer calls Add for each pair in the order listed, so every
            // resource string is fetched now, at construction, and not when a code is looked up.
            // Each pair couples two ids: the first pair takes its key from GetString(302830) and
            // its value from GetString(302820). Add throws ArgumentException if two key ids yield
            // equal strings and ArgumentNullException if a key comes back null, and either one
            // aborts the constructor. A null value is accepted, because Dictionary permits null
            // values for reference types.
            dtcToDescriptionMap = new Dictionary<String, String>()
            {
                { ResourceText.GetString(302830), ResourceText.GetString(302820) },
                { ResourceText.GetString(302799), ResourceText.GetString(302789) },
                { ResourceText.GetString(302754), ResourceText.GetString(302744) },
                { ResourceText.GetString(302715), ResourceText.GetString(302705) },
                { ResourceText.GetString(302694), ResourceText.GetString(302684) },
                { ResourceText.GetString(302670), ResourceText.GetString(302660) },
                { ResourceText.GetString(302629), ResourceText.GetString(302619) },
                { ResourceText.GetString(302596), ResourceText.GetString(303098) },
                { ResourceText.GetString(303083), ResourceText.GetString(303073) },
                { ResourceText.GetString(303052), ResourceText.GetString(303042) },
                { ResourceText.GetString(303027), ResourceText.GetString(303017) },
                { ResourceText.GetString(302994), ResourceText.GetString(302984) },
                { ResourceText.GetString(302966), ResourceText.GetString(302956) },
                { ResourceText.GetString(302884), ResourceText.GetString(302874) },
                { ResourceText.GetString(302332), ResourceText.GetString(302322) },
                { ResourceText.GetString(302281), ResourceText.GetString(302287) },
                { ResourceText.GetString(302236), ResourceText.GetString(302226) },
                { ResourceText.GetString(302183), ResourceText.GetString(302173) },
                { ResourceText.GetString(302126), ResourceText.GetString(302116) },
                { ResourceText.GetString(302567), ResourceText.GetString(302557) },
                { ResourceText.GetString(302491), ResourceText.GetString(302481) },
                { ResourceText.GetString(302424), ResourceText.GetString(302430) },
                { ResourceText.GetString(302396), ResourceText.GetString(302386) },
                { ResourceText.GetString(302366), ResourceText.GetString(302356) },
                { ResourceText.GetString(295674), ResourceText.GetString(295664) },
                { ResourceText.GetString(295654), ResourceText.GetString(295644) },
                { ResourceText.GetString(295619), ResourceText.GetString(295609) },
                { ResourceText.GetString(295590), ResourceText.GetString(295580) },
                { ResourceText.GetString(295549), ResourceText.GetString(295539) },
                { ResourceText.GetString(295502), ResourceText.GetString(295492) },
                { ResourceText.GetString(295469), ResourceText.GetString(295459) },
                { ResourceText.GetString(295425), ResourceText.GetString(295431) },
                { ResourceText.GetString(295885), ResourceText.GetString(295875) },
                { ResourceText.GetString(295842), ResourceText.GetString(295832) },
                { ResourceText.GetString(295793), ResourceText.GetString(295799) },
                { ResourceText.GetString(295759), ResourceText.GetString(295749) },
                { ResourceText.GetString(295715), ResourceText.GetString(295705) },
                { ResourceText.GetString(295691), ResourceText.GetString(295681) },
                { ResourceText.GetString(295151), ResourceText.GetString(295141) },
                { ResourceText.GetString(295118), ResourceText.GetString(295108) },
                { ResourceText.GetString(295082), ResourceText.GetString(295072) },
                { ResourceText.GetString(295042), ResourceText.GetString(295032) },
                { ResourceText.GetString(294945), ResourceText.GetString(294951) },
                { ResourceText.GetString(295417), ResourceText.GetString(295423) },
                { ResourceText.GetString(295366), ResourceText.GetString(295356) },
                { ResourceText.GetString(295326), ResourceText.GetString(295316) },
                { ResourceText.GetString(295277), ResourceText.GetString(295267) },
                { ResourceText.GetString(295255), ResourceText.GetString(295245) },
                { ResourceText.GetString(295221), ResourceText.GetString(295211) },
                { ResourceText.GetString(295173), ResourceText.GetString(296699) },
                { ResourceText.GetString(296673), ResourceText.GetString(296679) },
                { ResourceText.GetString(296635), ResourceText.GetString(296625) },
                { ResourceText.GetString(296605), ResourceText.GetString(296595) },
                { ResourceText.GetString(296575), ResourceText.GetString(296565) },
                { ResourceText.GetString(296528), ResourceText.GetString(296534) },
                { ResourceText.GetString(296500), ResourceText.GetString(296490) },
                { ResourceText.GetString(296464), ResourceText.GetString(296470) },
                { ResourceText.GetString(296933), ResourceText.GetString(296923) },
                { ResourceText.GetString(296886), ResourceText.GetString(296876) },
                { ResourceText.GetString(296855), ResourceText.GetString(296845) },
                { ResourceText.GetString(296823), ResourceText.GetString(296813) },
                { ResourceText.GetString(296759), ResourceText.GetString(296749) },
                { ResourceText.GetString(296168), ResourceText.GetString(296174) },
                { ResourceText.GetString(296148), ResourceText.GetString(296138) },
                { ResourceText.GetString(296121), ResourceText.GetString(296127) },
                { ResourceText.GetString(296106), ResourceText.GetString(296096) },
                { ResourceText.GetString(296085), ResourceText.GetString(296075) },
                { ResourceText.GetString(296026), ResourceText.GetString(296016) },
                { ResourceText.GetString(295970), ResourceText.GetString(295960) },
                { ResourceText.GetString(296423), ResourceText.GetString(296413) },
                { ResourceText.GetString(296347), ResourceText.GetString(296337) },
                { ResourceText.GetString(296284), ResourceText.GetString(296274) },
                { ResourceText.GetString(296208), ResourceText.GetString(296214) },
                { ResourceText.GetString(297685), ResourceText.GetString(297675) },
                { ResourceText.GetString(297609), ResourceText.GetString(297615) },
                { ResourceText.GetString(297546), ResourceText.GetString(297536) },
                { ResourceText.GetString(297486), ResourceText.GetString(297476) },
                { ResourceText.GetString(297959), ResourceText.GetString(297949) },
                { ResourceText.GetString(297919), ResourceText.GetString(297909) },
                { ResourceText.GetString(297876), ResourceText.GetString(297866) },
                { ResourceText.GetString(297847), ResourceText.GetString(297837) },
                { ResourceText.GetString(297793), ResourceText.GetString(297799) },
                { ResourceText.GetString(297791), ResourceText.GetString(297781) },
                { ResourceText.GetString(297746), ResourceText.GetString(297736) },
                { ResourceText.GetString(297191), ResourceText.GetString(297181) },
                { ResourceText.GetString(297159), ResourceText.GetString(297149) },
                { ResourceText.GetString(297127), ResourceText.GetString(297117) },
                { ResourceText.GetString(297095), ResourceText.GetString(297085) },
                { ResourceText.GetString(297067), ResourceText.GetString(297057) },
                { ResourceText.GetString(297037), ResourceText.GetString(297027) },
                { ResourceText.GetString(296984), ResourceText.GetString(296990) },
                { ResourceText.GetString(297433), ResourceText.GetString(297439) },
                { ResourceText.GetString(297385), ResourceText.GetString(297391) },
                { ResourceText.GetString(297353), ResourceText.GetString(297359) },
                { ResourceText.GetString(297321), ResourceText.GetString(297327) },
                { ResourceText.GetString(297303), ResourceText.GetString(297293) },
                { ResourceText.GetString(297274), ResourceText.GetString(297264) },
                { ResourceText.GetString(297243), ResourceText.GetString(297233) },
                { ResourceText.GetString(298744), ResourceText.GetString(298750) },
                { ResourceText.GetString(298717), ResourceText.GetString(298707) },
                { ResourceText.GetString(298682), ResourceText.GetString(298672) },
                { ResourceText.GetString(298653), ResourceText.GetString(298643) },
                { ResourceText.GetString(298620), ResourceText.GetString(298610) },
                { ResourceText.GetString(298579), ResourceText.GetString(298569) },
                { ResourceText.GetString(298546), ResourceText.GetString(298536) },
                { ResourceText.GetString(298525), ResourceText.GetString(298515) },
                { ResourceText.GetString(299003), ResourceText.GetString(298993) },
                { ResourceText.GetString(298990), ResourceText.GetString(298980) },
                { ResourceText.GetString(298954), ResourceText.GetString(298944) },
                { ResourceText.GetString(298912), ResourceText.GetString(298918) },
                { ResourceText.GetString(298885), ResourceText.GetString(298875) }
            };
            // Runs last, after all 111 pairs have been added, so MergeEntries receives the
            // complete table. Calling it before the assignment above would pass the field while it
            // is still null. How keys that already exist in the base class are treated is decided
            // inside MergeEntries, not here.
            MergeEntries(dtcToDescriptionMap);
        }
    }
}
