/*
 * Builds a fixed map of string pairs and hands it to the inherited MergeEntries method. Each key
 * and each value is fetched from StringTable.GetString by an integer id. The constructor fills a
 * local dictionary with 176 pairs, stores it in a private field, and then passes that same
 * dictionary on; nothing here reads the pairs back. SecondaryStringTable derives from this class,
 * so building one runs this constructor first and merges these pairs before its own.
 */
using System.Collections.Generic;


/// <summary>
/// MergeEntries is called without qualification and there is no partial declaration, so it comes
/// from StringMapHolder or one of its ancestors, reached through this base class.
/// </summary>
internal class PrimaryStringTable : StringMapHolder
{
    /// <summary>
    /// Private to this class, so the field of the same name in SecondaryStringTable is a separate
    /// field and does not replace this one. In the shown code it is written once, at the end of the
    /// constructor, and read once, in the MergeEntries call.
    /// </summary>
    private Dictionary<string, string> entries;

    /// <summary>
    /// Every new instance rebuilds the dictionary from scratch. That means two GetString calls per
    /// pair, 352 calls in all, and nothing here caches the result between instances.
    /// </summary>
    public PrimaryStringTable()
    {
        // The pairs are collected in a local variable first. If any Add below throws, the
        // constructor stops there, the field is never assigned and MergeEntries is never reached.
        Dictionary<string, string> map = new Dictionary<string, string>();
        // In each Add the key id is looked up before the value id, because C# evaluates arguments
        // left to right. Dictionary.Add throws ArgumentException when a key equals one already
        // present, and ArgumentNullException for a null key. All 176 key ids must therefore yield
        // distinct, non-null strings, while values may be null or repeated.
        map.Add(StringTable.GetString(353333), StringTable.GetString(353327));
        map.Add(StringTable.GetString(353365), StringTable.GetString(353359));
        map.Add(StringTable.GetString(353397), StringTable.GetString(353391));
        map.Add(StringTable.GetString(353466), StringTable.GetString(353460));
        map.Add(StringTable.GetString(353534), StringTable.GetString(353528));
        map.Add(StringTable.GetString(355075), StringTable.GetString(355133));
        map.Add(StringTable.GetString(355143), StringTable.GetString(355137));
        map.Add(StringTable.GetString(355220), StringTable.GetString(355214));
        map.Add(StringTable.GetString(355232), StringTable.GetString(355290));
        map.Add(StringTable.GetString(355309), StringTable.GetString(355303));
        map.Add(StringTable.GetString(354873), StringTable.GetString(354867));
        map.Add(StringTable.GetString(354936), StringTable.GetString(354930));
        map.Add(StringTable.GetString(354998), StringTable.GetString(354992));
        map.Add(StringTable.GetString(355061), StringTable.GetString(355055));
        map.Add(StringTable.GetString(354611), StringTable.GetString(354605));
        map.Add(StringTable.GetString(354683), StringTable.GetString(354677));
        map.Add(StringTable.GetString(354745), StringTable.GetString(354739));
        map.Add(StringTable.GetString(354806), StringTable.GetString(354800));
        map.Add(StringTable.GetString(354362), StringTable.GetString(354356));
        map.Add(StringTable.GetString(354369), StringTable.GetString(354427));
        map.Add(StringTable.GetString(354448), StringTable.GetString(354442));
        map.Add(StringTable.GetString(354526), StringTable.GetString(354520));
        map.Add(StringTable.GetString(354550), StringTable.GetString(354544));
        map.Add(StringTable.GetString(356101), StringTable.GetString(356159));
        map.Add(StringTable.GetString(356179), StringTable.GetString(356173));
        map.Add(StringTable.GetString(356254), StringTable.GetString(356248));
        map.Add(StringTable.GetString(356270), StringTable.GetString(356264));
        map.Add(StringTable.GetString(356331), StringTable.GetString(356325));
        map.Add(StringTable.GetString(355900), StringTable.GetString(355894));
        map.Add(StringTable.GetString(355961), StringTable.GetString(355955));
        map.Add(StringTable.GetString(356017), StringTable.GetString(356011));
        // Dictionary ordering plays no part in lookups, so a new pair can go anywhere in this
        // list. Its key only has to differ from every key already added here.
        map.Add(StringTable.GetString(356068), StringTable.GetString(355614));
        map.Add(StringTable.GetString(355630), StringTable.GetString(355624));
        map.Add(StringTable.GetString(355703), StringTable.GetString(355697));
        map.Add(StringTable.GetString(355766), StringTable.GetString(355760));
        map.Add(StringTable.GetString(355830), StringTable.GetString(355824));
        map.Add(StringTable.GetString(355381), StringTable.GetString(355375));
        map.Add(StringTable.GetString(355445), StringTable.GetString(355439));
        map.Add(StringTable.GetString(355508), StringTable.GetString(355502));
        map.Add(StringTable.GetString(355544), StringTable.GetString(355538));
        map.Add(StringTable.GetString(355573), StringTable.GetString(355567));
        map.Add(StringTable.GetString(348954), StringTable.GetString(348948));
        map.Add(StringTable.GetString(348970), StringTable.GetString(348964));
        map.Add(StringTable.GetString(349049), StringTable.GetString(349043));
        map.Add(StringTable.GetString(349108), StringTable.GetString(349102));
        map.Add(StringTable.GetString(349166), StringTable.GetString(349160));
        map.Add(StringTable.GetString(348713), StringTable.GetString(348707));
        map.Add(StringTable.GetString(348771), StringTable.GetString(348829));
        map.Add(StringTable.GetString(348858), StringTable.GetString(348852));
        map.Add(StringTable.GetString(348883), StringTable.GetString(348877));
        map.Add(StringTable.GetString(348429), StringTable.GetString(348423));
        map.Add(StringTable.GetString(348487), StringTable.GetString(348481));
        map.Add(StringTable.GetString(348565), StringTable.GetString(348559));
        map.Add(StringTable.GetString(348578), StringTable.GetString(348636));
        map.Add(StringTable.GetString(348656), StringTable.GetString(348650));
        map.Add(StringTable.GetString(348221), StringTable.GetString(348215));
        map.Add(StringTable.GetString(348253), StringTable.GetString(348247));
        map.Add(StringTable.GetString(348263), StringTable.GetString(348257));
        map.Add(StringTable.GetString(348330), StringTable.GetString(348324));
        map.Add(StringTable.GetString(348396), StringTable.GetString(348390));
        map.Add(StringTable.GetString(349999), StringTable.GetString(349993));
        map.Add(StringTable.GetString(350065), StringTable.GetString(350059));
        map.Add(StringTable.GetString(350080), StringTable.GetString(350138));
        map.Add(StringTable.GetString(350159), StringTable.GetString(350153));
        map.Add(StringTable.GetString(349727), StringTable.GetString(349721));
        map.Add(StringTable.GetString(349731), StringTable.GetString(349789));
        map.Add(StringTable.GetString(349815), StringTable.GetString(349809));
        map.Add(StringTable.GetString(349841), StringTable.GetString(349835));
        map.Add(StringTable.GetString(349908), StringTable.GetString(349902));
        map.Add(StringTable.GetString(349462), StringTable.GetString(349456));
        map.Add(StringTable.GetString(349475), StringTable.GetString(349533));
        map.Add(StringTable.GetString(349554), StringTable.GetString(349548));
        map.Add(StringTable.GetString(349568), StringTable.GetString(349626));
        map.Add(StringTable.GetString(349641), StringTable.GetString(349635));
        map.Add(StringTable.GetString(349199), StringTable.GetString(349193));
        // This line and the next pass the same value id, 349279, under different key ids. Two keys
        // therefore lead to one string, and changing what that id returns changes both entries.
        map.Add(StringTable.GetString(349221), StringTable.GetString(349279));
        // Shares its value id with the line above. Removing either pair leaves the other intact,
        // because each key is a separate dictionary entry.
        map.Add(StringTable.GetString(349297), StringTable.GetString(349279));
        map.Add(StringTable.GetString(349291), StringTable.GetString(349285));
        map.Add(StringTable.GetString(349357), StringTable.GetString(349351));
        map.Add(StringTable.GetString(349422), StringTable.GetString(349416));
        map.Add(StringTable.GetString(351034), StringTable.GetString(351028));
        map.Add(StringTable.GetString(351045), StringTable.GetString(351103));
        map.Add(StringTable.GetString(351073), StringTable.GetString(351131));
        map.Add(StringTable.GetString(351162), StringTable.GetString(351156));
        map.Add(StringTable.GetString(351226), StringTable.GetString(351220));
        map.Add(StringTable.GetString(350775), StringTable.GetString(350769));
        map.Add(StringTable.GetString(350835), StringTable.GetString(350829));
        map.Add(StringTable.GetString(350896), StringTable.GetString(350890));
        map.Add(StringTable.GetString(350956), StringTable.GetString(350950));
        map.Add(StringTable.GetString(350505), StringTable.GetString(350499));
        map.Add(StringTable.GetString(350565), StringTable.GetString(350623));
        map.Add(StringTable.GetString(350626), StringTable.GetString(350684));
        map.Add(StringTable.GetString(350238), StringTable.GetString(350232));
        map.Add(StringTable.GetString(350252), StringTable.GetString(350246));
        map.Add(StringTable.GetString(350313), StringTable.GetString(350307));
        map.Add(StringTable.GetString(350373), StringTable.GetString(350431));
        map.Add(StringTable.GetString(350434), StringTable.GetString(352028));
        map.Add(StringTable.GetString(352094), StringTable.GetString(352088));
        map.Add(StringTable.GetString(352155), StringTable.GetString(352149));
        map.Add(StringTable.GetString(352215), StringTable.GetString(352209));
        map.Add(StringTable.GetString(351764), StringTable.GetString(351758));
        map.Add(StringTable.GetString(351824), StringTable.GetString(351818));
        map.Add(StringTable.GetString(351849), StringTable.GetString(351843));
        map.Add(StringTable.GetString(351873), StringTable.GetString(351931));
        map.Add(StringTable.GetString(351962), StringTable.GetString(351956));
        map.Add(StringTable.GetString(351514), StringTable.GetString(351508));
        map.Add(StringTable.GetString(351537), StringTable.GetString(351531));
        map.Add(StringTable.GetString(351562), StringTable.GetString(351556));
        map.Add(StringTable.GetString(351619), StringTable.GetString(351677));
        map.Add(StringTable.GetString(351739), StringTable.GetString(350059));
        map.Add(StringTable.GetString(351733), StringTable.GetString(351727));
        map.Add(StringTable.GetString(351261), StringTable.GetString(351255));
        map.Add(StringTable.GetString(351283), StringTable.GetString(351277));
        map.Add(StringTable.GetString(351269), StringTable.GetString(351327));
        map.Add(StringTable.GetString(351296), StringTable.GetString(351354));
        map.Add(StringTable.GetString(351373), StringTable.GetString(351367));
        map.Add(StringTable.GetString(351399), StringTable.GetString(351393));
        map.Add(StringTable.GetString(351431), StringTable.GetString(351425));
        map.Add(StringTable.GetString(351463), StringTable.GetString(351457));
        map.Add(StringTable.GetString(344839), StringTable.GetString(344833));
        map.Add(StringTable.GetString(344865), StringTable.GetString(344923));
        map.Add(StringTable.GetString(344937), StringTable.GetString(344931));
        map.Add(StringTable.GetString(345010), StringTable.GetString(345004));
        map.Add(StringTable.GetString(345081), StringTable.GetString(345075));
        map.Add(StringTable.GetString(344589), StringTable.GetString(344583));
        map.Add(StringTable.GetString(344665), StringTable.GetString(344659));
        map.Add(StringTable.GetString(344679), StringTable.GetString(344673));
        map.Add(StringTable.GetString(344756), StringTable.GetString(344750));
        map.Add(StringTable.GetString(344785), StringTable.GetString(344779));
        map.Add(StringTable.GetString(344813), StringTable.GetString(344807));
        map.Add(StringTable.GetString(344332), StringTable.GetString(344326));
        map.Add(StringTable.GetString(344414), StringTable.GetString(344408));
        map.Add(StringTable.GetString(344398), StringTable.GetString(344392));
        map.Add(StringTable.GetString(344417), StringTable.GetString(344475));
        map.Add(StringTable.GetString(344538), StringTable.GetString(344532));
        map.Add(StringTable.GetString(344082), StringTable.GetString(344076));
        map.Add(StringTable.GetString(344159), StringTable.GetString(344153));
        map.Add(StringTable.GetString(344164), StringTable.GetString(344222));
        map.Add(StringTable.GetString(344230), StringTable.GetString(344224));
        map.Add(StringTable.GetString(344295), StringTable.GetString(344289));
        map.Add(StringTable.GetString(345911), StringTable.GetString(345905));
        // This line and the next both use value id 345920, so their two distinct keys map to the
        // same string.
        map.Add(StringTable.GetString(345926), StringTable.GetString(345920));
        map.Add(StringTable.GetString(346004), StringTable.GetString(345920));
        map.Add(StringTable.GetString(345998), StringTable.GetString(345992));
        map.Add(StringTable.GetString(346060), StringTable.GetString(346054));
        map.Add(StringTable.GetString(345618), StringTable.GetString(345612));
        map.Add(StringTable.GetString(345688), StringTable.GetString(345682));
        map.Add(StringTable.GetString(345700), StringTable.GetString(345758));
        map.Add(StringTable.GetString(345785), StringTable.GetString(345779));
        map.Add(StringTable.GetString(345805), StringTable.GetString(345799));
        map.Add(StringTable.GetString(345834), StringTable.GetString(345828));
        map.Add(StringTable.GetString(345354), StringTable.GetString(345348));
        map.Add(StringTable.GetString(345380), StringTable.GetString(345438));
        map.Add(StringTable.GetString(345464), StringTable.GetString(345458));
        map.Add(StringTable.GetString(345474), StringTable.GetString(345532));
        map.Add(StringTable.GetString(345556), StringTable.GetString(345550));
        // A duplicate key on any line, including late ones like this, makes the whole constructor
        // throw at that point. The pairs added earlier are then lost with the local map.
        map.Add(StringTable.GetString(345573), StringTable.GetString(345119));
        map.Add(StringTable.GetString(345088), StringTable.GetString(345146));
        map.Add(StringTable.GetString(345162), StringTable.GetString(345156));
        map.Add(StringTable.GetString(345185), StringTable.GetString(345243));
        map.Add(StringTable.GetString(345269), StringTable.GetString(345263));
        map.Add(StringTable.GetString(345306), StringTable.GetString(345300));
        map.Add(StringTable.GetString(345290), StringTable.GetString(345284));
        map.Add(StringTable.GetString(346905), StringTable.GetString(346899));
        map.Add(StringTable.GetString(346912), StringTable.GetString(346970));
        map.Add(StringTable.GetString(346983), StringTable.GetString(346977));
        map.Add(StringTable.GetString(347054), StringTable.GetString(347048));
        map.Add(StringTable.GetString(347125), StringTable.GetString(347119));
        map.Add(StringTable.GetString(346684), StringTable.GetString(346678));
        map.Add(StringTable.GetString(346713), StringTable.GetString(346707));
        map.Add(StringTable.GetString(346741), StringTable.GetString(346735));
        map.Add(StringTable.GetString(346771), StringTable.GetString(346765));
        map.Add(StringTable.GetString(346800), StringTable.GetString(346794));
        map.Add(StringTable.GetString(346823), StringTable.GetString(346817));
        map.Add(StringTable.GetString(346850), StringTable.GetString(346396));
        // This is the last of the 176 pairs. Any pair added after it is included in the same
        // merge, since the field and the MergeEntries call come only after the final Add.
        map.Add(StringTable.GetString(346369), StringTable.GetString(346427));

        // Assigned only once every Add has succeeded, so the field never holds a partly filled
        // map.
        entries = map;
        // This passes a reference to the dictionary the field holds. It runs as the last step of
        // construction; for a SecondaryStringTable it finishes before the derived constructor body
        // starts, so these pairs are merged before the secondary ones.
        MergeEntries(entries);
    }

}
