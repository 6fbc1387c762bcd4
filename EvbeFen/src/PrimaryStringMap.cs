/// <summary>
/// Builds a fixed string-to-string table in which every key and value is fetched from
/// StringTable.GetString by numeric id, then hands the finished table to the inherited
/// MergeEntries. All the work happens in the constructor. The pairs go one by one into a local
/// dictionary, which is then stored in the entries field. Only after that is MergeEntries called,
/// so the field is already set when the merge runs. SecondaryStringMap follows the same steps with
/// its own shorter list of pairs.
/// </summary>
internal class PrimaryStringMap : PrimaryStringTable {
	/// <summary>
	/// Refers to the same dictionary object that is passed to MergeEntries, so the field and that
	/// argument name one instance. It is set once, in the constructor, and only after every pair
	/// has been added.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, string> entries;
	/// <summary>
	/// Initializes object of the <see cref="PrimaryStringMap"/> class.
	/// </summary>
	public PrimaryStringMap() {
		// Created without a comparer, so it uses the default string equality: keys match by exact,
		// case-sensitive content. Two ids that resolve to texts differing only in letter case
		// therefore make two separate entries.
		System.Collections.Generic.Dictionary<string, string> map = new System.Collections.Generic.Dictionary<string, string>();
		// Each Add resolves the key id first and then the value id. Add throws ArgumentException
		// if that key text is already present and ArgumentNullException if the key is null, while
		// a null value is accepted. One bad pair anywhere in this list aborts the whole
		// constructor, and no instance is produced.
		map.Add(StringTable.GetString(348110), StringTable.GetString(348104));
		map.Add(StringTable.GetString(348143), StringTable.GetString(348137));
		map.Add(StringTable.GetString(347658), StringTable.GetString(347652));
		map.Add(StringTable.GetString(347683), StringTable.GetString(347741));
		map.Add(StringTable.GetString(347718), StringTable.GetString(347712));
		map.Add(StringTable.GetString(347758), StringTable.GetString(347752));
		map.Add(StringTable.GetString(347785), StringTable.GetString(347779));
		map.Add(StringTable.GetString(347816), StringTable.GetString(347810));
		map.Add(StringTable.GetString(347859), StringTable.GetString(347853));
		map.Add(StringTable.GetString(347888), StringTable.GetString(347882));
		map.Add(StringTable.GetString(347419), StringTable.GetString(347413));
		map.Add(StringTable.GetString(347450), StringTable.GetString(347444));
		map.Add(StringTable.GetString(347478), StringTable.GetString(347472));
		map.Add(StringTable.GetString(347528), StringTable.GetString(347522));
		map.Add(StringTable.GetString(347552), StringTable.GetString(347610));
		map.Add(StringTable.GetString(347637), StringTable.GetString(347631));
		map.Add(StringTable.GetString(347136), StringTable.GetString(347194));
		map.Add(StringTable.GetString(347207), StringTable.GetString(347201));
		map.Add(StringTable.GetString(347278), StringTable.GetString(347272));
		map.Add(StringTable.GetString(347335), StringTable.GetString(347329));
		// Each key is checked against every key added so far, not just those on nearby lines. A
		// pair here whose key id yields the same text as any earlier key fails the same way a
		// literally repeated id would.
		map.Add(StringTable.GetString(373507), StringTable.GetString(373565));
		map.Add(StringTable.GetString(373572), StringTable.GetString(373630));
		map.Add(StringTable.GetString(373600), StringTable.GetString(373658));
		map.Add(StringTable.GetString(373694), StringTable.GetString(373688));
		map.Add(StringTable.GetString(373666), StringTable.GetString(373724));
		map.Add(StringTable.GetString(373702), StringTable.GetString(373696));
		map.Add(StringTable.GetString(373739), StringTable.GetString(373733));
		map.Add(StringTable.GetString(373254), StringTable.GetString(373248));
		map.Add(StringTable.GetString(373281), StringTable.GetString(373339));
		map.Add(StringTable.GetString(373358), StringTable.GetString(373352));
		map.Add(StringTable.GetString(373393), StringTable.GetString(373387));
		map.Add(StringTable.GetString(373421), StringTable.GetString(373415));
		map.Add(StringTable.GetString(373489), StringTable.GetString(373483));
		map.Add(StringTable.GetString(373002), StringTable.GetString(372996));
		map.Add(StringTable.GetString(373085), StringTable.GetString(373079));
		map.Add(StringTable.GetString(373103), StringTable.GetString(373097));
		map.Add(StringTable.GetString(373131), StringTable.GetString(373125));
		map.Add(StringTable.GetString(373171), StringTable.GetString(373165));
		map.Add(StringTable.GetString(373199), StringTable.GetString(373193));
		map.Add(StringTable.GetString(373230), StringTable.GetString(373224));
		map.Add(StringTable.GetString(372754), StringTable.GetString(372748));
		map.Add(StringTable.GetString(372778), StringTable.GetString(372772));
		map.Add(StringTable.GetString(372877), StringTable.GetString(372871));
		map.Add(StringTable.GetString(372901), StringTable.GetString(372959));
		map.Add(StringTable.GetString(372966), StringTable.GetString(372960));
		// Lookups into the finished map depend only on key text. The order of these Add calls can
		// change without changing what any key returns, provided no key repeats.
		map.Add(StringTable.GetString(374590), StringTable.GetString(374584));
		map.Add(StringTable.GetString(374609), StringTable.GetString(374603));
		map.Add(StringTable.GetString(374647), StringTable.GetString(374641));
		map.Add(StringTable.GetString(374681), StringTable.GetString(374675));
		map.Add(StringTable.GetString(374697), StringTable.GetString(374691));
		map.Add(StringTable.GetString(374733), StringTable.GetString(374727));
		map.Add(StringTable.GetString(374755), StringTable.GetString(374301));
		map.Add(StringTable.GetString(374273), StringTable.GetString(374331));
		map.Add(StringTable.GetString(374367), StringTable.GetString(374361));
		map.Add(StringTable.GetString(374396), StringTable.GetString(374390));
		map.Add(StringTable.GetString(374424), StringTable.GetString(374418));
		map.Add(StringTable.GetString(374460), StringTable.GetString(374454));
		map.Add(StringTable.GetString(374473), StringTable.GetString(374467));
		map.Add(StringTable.GetString(374038), StringTable.GetString(374032));
		map.Add(StringTable.GetString(374071), StringTable.GetString(374065));
		map.Add(StringTable.GetString(374103), StringTable.GetString(374097));
		map.Add(StringTable.GetString(374167), StringTable.GetString(374161));
		map.Add(StringTable.GetString(374228), StringTable.GetString(374222));
		map.Add(StringTable.GetString(374264), StringTable.GetString(374258));
		map.Add(StringTable.GetString(374245), StringTable.GetString(373791));
		map.Add(StringTable.GetString(373778), StringTable.GetString(373772));
		map.Add(StringTable.GetString(373817), StringTable.GetString(373811));
		map.Add(StringTable.GetString(373826), StringTable.GetString(373884));
		map.Add(StringTable.GetString(373898), StringTable.GetString(373892));
		map.Add(StringTable.GetString(373959), StringTable.GetString(373953));
		// Every construction of this class calls StringTable.GetString twice per pair, once for
		// the key and once for the value. With 111 pairs, that is 222 calls per instance.
		map.Add(StringTable.GetString(375555), StringTable.GetString(375613));
		map.Add(StringTable.GetString(375616), StringTable.GetString(375674));
		map.Add(StringTable.GetString(375740), StringTable.GetString(375734));
		map.Add(StringTable.GetString(375801), StringTable.GetString(375795));
		map.Add(StringTable.GetString(375349), StringTable.GetString(375343));
		map.Add(StringTable.GetString(375410), StringTable.GetString(375404));
		map.Add(StringTable.GetString(375470), StringTable.GetString(375464));
		map.Add(StringTable.GetString(375495), StringTable.GetString(375489));
		map.Add(StringTable.GetString(375071), StringTable.GetString(375065));
		map.Add(StringTable.GetString(375096), StringTable.GetString(375090));
		map.Add(StringTable.GetString(375127), StringTable.GetString(375121));
		map.Add(StringTable.GetString(375149), StringTable.GetString(375143));
		map.Add(StringTable.GetString(375199), StringTable.GetString(375193));
		map.Add(StringTable.GetString(375226), StringTable.GetString(375220));
		map.Add(StringTable.GetString(375239), StringTable.GetString(375233));
		map.Add(StringTable.GetString(375271), StringTable.GetString(375265));
		map.Add(StringTable.GetString(374791), StringTable.GetString(374785));
		map.Add(StringTable.GetString(374823), StringTable.GetString(374817));
		map.Add(StringTable.GetString(374867), StringTable.GetString(374861));
		map.Add(StringTable.GetString(374897), StringTable.GetString(374891));
		map.Add(StringTable.GetString(374916), StringTable.GetString(374974));
		map.Add(StringTable.GetString(374981), StringTable.GetString(375039));
		// Only keys are checked for repeats. The same id may serve as a value in several pairs, or
		// as a key in one pair and a value in another, without making Add throw.
		map.Add(StringTable.GetString(376597), StringTable.GetString(376591));
		map.Add(StringTable.GetString(376629), StringTable.GetString(376623));
		map.Add(StringTable.GetString(376661), StringTable.GetString(376655));
		map.Add(StringTable.GetString(376695), StringTable.GetString(376689));
		map.Add(StringTable.GetString(376674), StringTable.GetString(376732));
		map.Add(StringTable.GetString(376707), StringTable.GetString(376765));
		map.Add(StringTable.GetString(376740), StringTable.GetString(376798));
		map.Add(StringTable.GetString(376769), StringTable.GetString(376827));
		map.Add(StringTable.GetString(376802), StringTable.GetString(376348));
		map.Add(StringTable.GetString(376321), StringTable.GetString(376379));
		map.Add(StringTable.GetString(376352), StringTable.GetString(376410));
		map.Add(StringTable.GetString(376443), StringTable.GetString(376437));
		map.Add(StringTable.GetString(376474), StringTable.GetString(376468));
		map.Add(StringTable.GetString(376449), StringTable.GetString(376507));
		map.Add(StringTable.GetString(376483), StringTable.GetString(376541));
		map.Add(StringTable.GetString(376526), StringTable.GetString(376520));
		map.Add(StringTable.GetString(376562), StringTable.GetString(376556));
		map.Add(StringTable.GetString(376076), StringTable.GetString(376070));
		// This is the final pair. Any pair added after it still reaches both entries and
		// MergeEntries, because both are set below from this same local dictionary.
		map.Add(StringTable.GetString(376105), StringTable.GetString(376099));
		// Assigned only after every Add has returned, so the field never holds a partly filled
		// dictionary: if an Add throws, construction stops before this line.
		entries = map;
		// Called exactly once, as the constructor's last step, with the complete map. Calls that
		// run inside MergeEntries see the entries field already set.
		MergeEntries(entries);
	}
}
