/*
 * Adds 13 more string pairs on top of PrimaryStringTable. The base constructor runs first and
 * merges its 176 pairs, then this constructor builds and merges its own map the same way.
 */
using System.Collections.Generic;


internal class SecondaryStringTable : PrimaryStringTable
{
    /// <summary>
    /// Separate from the base class's private field of the same name, and holds only this class's
    /// 13 pairs.
    /// </summary>
    private Dictionary<string, string> entries;

    public SecondaryStringTable()
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        map.Add(StringTable.GetString(346402), StringTable.GetString(346460));
        map.Add(StringTable.GetString(346474), StringTable.GetString(346468));
        map.Add(StringTable.GetString(346555), StringTable.GetString(346549));
        map.Add(StringTable.GetString(346561), StringTable.GetString(346619));
        map.Add(StringTable.GetString(346117), StringTable.GetString(346175));
        map.Add(StringTable.GetString(346207), StringTable.GetString(346201));
        map.Add(StringTable.GetString(346223), StringTable.GetString(346217));
        map.Add(StringTable.GetString(346303), StringTable.GetString(346297));
        map.Add(StringTable.GetString(346319), StringTable.GetString(346313));
        map.Add(StringTable.GetString(347935), StringTable.GetString(347929));
        map.Add(StringTable.GetString(347940), StringTable.GetString(347998));
        map.Add(StringTable.GetString(348018), StringTable.GetString(348012));
        map.Add(StringTable.GetString(348034), StringTable.GetString(348092));

        entries = map;
        // This is the second MergeEntries call on the same object, after the base call, and it
        // passes only these 13 pairs.
        MergeEntries(entries);
    }
}
