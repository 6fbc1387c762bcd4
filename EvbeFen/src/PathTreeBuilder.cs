using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Builds a tree of named groups and leaf entries from the fixed entries table. Groups with the
/// same name at the same level are merged, and both groups and leaves keep the order in which they
/// were first added.
/// </summary>
internal class PathTreeBuilder
{
    /// <summary>
    /// Each path is split into segments, and the last segment becomes the leaf name. An empty note
    /// is kept as an empty string, not turned into null.
    /// </summary>
    private (string path, string value, string note)[] entries = new[]
    {
        (path: StringTable.GetString(28108), value: StringTable.GetString(28131), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(21022), value: StringTable.GetString(20995), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(21037), value: StringTable.GetString(28131), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(21135), value: StringTable.GetString(20995), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(21201), value: StringTable.GetString(28131), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(21218), value: StringTable.GetString(20995), note: StringTable.GetString(27708)),
        (path: StringTable.GetString(20851), value: StringTable.GetString(20864), note: ""),
        (path: StringTable.GetString(20513), value: StringTable.GetString(20562), note: ""),
        (path: StringTable.GetString(20603), value: StringTable.GetString(22323), note: StringTable.GetString(22312)),
        (path: StringTable.GetString(22304), value: StringTable.GetString(22373), note: StringTable.GetString(22422)),
        (path: StringTable.GetString(22412), value: StringTable.GetString(22445), note: ""),
        (path: StringTable.GetString(22022), value: StringTable.GetString(22052), note: ""),
        (path: StringTable.GetString(22096), value: StringTable.GetString(22123), note: ""),
        (path: StringTable.GetString(22222), value: StringTable.GetString(22052), note: ""),
        (path: StringTable.GetString(22243), value: StringTable.GetString(22123), note: ""),
        (path: StringTable.GetString(21865), value: StringTable.GetString(21904), note: StringTable.GetString(21951)),
        (path: StringTable.GetString(21587), value: StringTable.GetString(21720), note: StringTable.GetString(21750)),
        (path: StringTable.GetString(21742), value: StringTable.GetString(23383), note: ""),
        (path: StringTable.GetString(23370), value: StringTable.GetString(23396), note: StringTable.GetString(21951)),
        (path: StringTable.GetString(23442), value: StringTable.GetString(23494), note: StringTable.GetString(21750)),
        (path: StringTable.GetString(23266), value: StringTable.GetString(22801), note: ""),
        (path: StringTable.GetString(22786), value: StringTable.GetString(22625), note: ""),
        (path: StringTable.GetString(22775), value: StringTable.GetString(24446), note: StringTable.GetString(24420)),
        (path: StringTable.GetString(24502), value: StringTable.GetString(24517), note: StringTable.GetString(24130)),
        (path: StringTable.GetString(24162), value: StringTable.GetString(24249), note: StringTable.GetString(23829)),
        (path: StringTable.GetString(23853), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(17240), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(17329), value: StringTable.GetString(17380), note: StringTable.GetString(17027)),
        (path: StringTable.GetString(17111), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(16887), value: StringTable.GetString(16442), note: StringTable.GetString(17027)),
        (path: StringTable.GetString(16472), value: StringTable.GetString(16480), note: StringTable.GetString(16527)),
        (path: StringTable.GetString(16519), value: StringTable.GetString(16557), note: ""),
        (path: StringTable.GetString(16544), value: StringTable.GetString(18197), note: ""),
        (path: StringTable.GetString(18403), value: StringTable.GetString(17927), note: ""),
        (path: StringTable.GetString(17961), value: StringTable.GetString(18003), note: StringTable.GetString(17988)),
        (path: StringTable.GetString(18029), value: StringTable.GetString(17719), note: StringTable.GetString(17988)),
        (path: StringTable.GetString(17766), value: StringTable.GetString(17797), note: StringTable.GetString(17832)),
        (path: StringTable.GetString(17873), value: StringTable.GetString(24249), note: StringTable.GetString(23829)),
        (path: StringTable.GetString(17459), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(17565), value: StringTable.GetString(17380), note: StringTable.GetString(17027)),
        (path: StringTable.GetString(17598), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(17600), value: StringTable.GetString(19312), note: ""),
        (path: StringTable.GetString(18957), value: StringTable.GetString(19073), note: ""),
        (path: StringTable.GetString(19164), value: StringTable.GetString(18776), note: ""),
        (path: StringTable.GetString(18837), value: StringTable.GetString(18896), note: ""),
        (path: StringTable.GetString(18929), value: StringTable.GetString(18656), note: StringTable.GetString(20379)),
        (path: StringTable.GetString(20361), value: StringTable.GetString(20404), note: StringTable.GetString(20079)),
        (path: StringTable.GetString(20123), value: StringTable.GetString(19848), note: StringTable.GetString(19897)),
        (path: StringTable.GetString(19875), value: StringTable.GetString(19533), note: StringTable.GetString(19897)),
        (path: StringTable.GetString(19583), value: StringTable.GetString(19553), note: StringTable.GetString(19603)),
        (path: StringTable.GetString(45977), value: StringTable.GetString(19533), note: StringTable.GetString(19897)),
        (path: StringTable.GetString(45647), value: StringTable.GetString(45706), note: StringTable.GetString(45749)),
        (path: StringTable.GetString(45741), value: StringTable.GetString(45770), note: StringTable.GetString(45813)),
        (path: StringTable.GetString(45803), value: StringTable.GetString(24249), note: StringTable.GetString(23829)),
        (path: StringTable.GetString(45335), value: StringTable.GetString(23906), note: StringTable.GetString(24029)),
        (path: StringTable.GetString(45431), value: StringTable.GetString(45534), note: ""),
        (path: StringTable.GetString(45557), value: StringTable.GetString(45534), note: ""),
        (path: StringTable.GetString(45140), value: StringTable.GetString(45187), note: ""),
        (path: StringTable.GetString(45248), value: StringTable.GetString(45284), note: StringTable.GetString(46870)),
        (path: StringTable.GetString(46856), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(46936), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(46974), value: StringTable.GetString(45284), note: StringTable.GetString(46870)),
        (path: StringTable.GetString(46985), value: StringTable.GetString(47101), note: StringTable.GetString(46681)),
        (path: StringTable.GetString(46667), value: StringTable.GetString(47101), note: StringTable.GetString(46681)),
        (path: StringTable.GetString(46750), value: StringTable.GetString(46760), note: StringTable.GetString(46810)),
        (path: StringTable.GetString(46796), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(46835), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(46515), value: StringTable.GetString(47101), note: StringTable.GetString(46681)),
        (path: StringTable.GetString(46109), value: StringTable.GetString(46760), note: StringTable.GetString(46810)),
        (path: StringTable.GetString(48019), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(48058), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(48098), value: StringTable.GetString(46900), note: StringTable.GetString(46880)),
        (path: StringTable.GetString(47679), value: StringTable.GetString(45534), note: ""),
        (path: StringTable.GetString(47435), value: StringTable.GetString(45187), note: ""),
        (path: StringTable.GetString(47469), value: StringTable.GetString(22323), note: StringTable.GetString(47505)),
        (path: StringTable.GetString(47568), value: StringTable.GetString(47590), note: ""),
        (path: StringTable.GetString(47213), value: StringTable.GetString(47590), note: ""),
        (path: StringTable.GetString(47295), value: StringTable.GetString(48936), note: ""),
        (path: StringTable.GetString(48976), value: StringTable.GetString(49016), note: ""),
        (path: StringTable.GetString(48995), value: StringTable.GetString(49030), note: ""),
        (path: StringTable.GetString(49069), value: StringTable.GetString(48717), note: "")
    };

    /// <summary>
    /// Returns an unnamed root node. Every call rebuilds the whole tree from scratch, so two calls
    /// give equal but separate trees.
    /// </summary>
    public PathNode Build()
    {
        var records = new List<PathRecord>();

        foreach (var (path, value, note) in entries)
        {
            // StringSplitOptions.None keeps empty segments. Two separators in a row, or one at the
            // start or end, produce a segment named "". That segment becomes a group or leaf with
            // an empty name, not something that gets skipped.
            var segments = path.Split(StringTable.GetString(28028), StringSplitOptions.None);
            // Segments are consumed from depth 0, and each level of recursion handles one segment.
            AddPath(records, 0, segments, value, note);
        }

        return new PathNode("", BuildNodes(records), BuildLeaves(records));
    }

    /// <summary>
    /// Adds one path to the records for the current depth, creating or reusing a group for each
    /// segment before the last. For example, segments ["A", "B", "C"] create or find group A, then
    /// group B inside A, and add leaf C inside B.
    /// </summary>
    private void AddPath(List<PathRecord> records, int depth, string[] segments, string value, string note)
    {
        // String.Split never returns an empty array, so this guard is only reached if AddPath is
        // called directly with no segments.
        if (segments.Length == 0)
            return;

        // At the last segment, depth equals Length - 1, so segments[^1] is the same as
        // segments[depth].
        if (depth + 1 == segments.Length)
        {
            var leafName = segments[^1];
            // Leaves are never merged. Two entries with the same path both appear as separate
            // leaves.
            records.Add(new PathRecord
            {
                Name = leafName,
                Value = value,
                Note = note
            });
            return;
        }

        var groupName = segments[depth];
        // Only groups are matched here. A leaf with the same name at the same level does not block
        // or absorb a group with that name.
        var index = FindGroup(records, groupName);
        List<PathRecord> children;

        if (index == -1)
        {
            children = new List<PathRecord>();
            records.Add(new PathRecord
            {
                Name = groupName,
                Children = children
            });
        }
        else
        {
            // PathRecord is a struct, so indexing gives a copy. The copy still points to the same
            // List, which means adding to it changes the stored group.
            children = records[index].Children;
        }

        AddPath(children, depth + 1, segments, value, note);
    }

    /// <summary>
    /// Returns the index of the first group with this name, or -1 if there is none. Leaf records
    /// have null Children and are skipped. This is a linear scan, so building a level costs time
    /// proportional to its size.
    /// </summary>
    private int FindGroup(List<PathRecord> records, string name)
    {
        for (var i = 0; i < records.Count; i++)
        {
            var record = records[i];

            if (record.Name == name && record.Children != null)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Converts a group record into a node, splitting its children into subgroups and leaves.
    /// </summary>
    private PathNode BuildNode(PathRecord record)
    {
        var children = BuildNodes(record.Children);
        var leaves = BuildLeaves(record.Children);

        return new PathNode(
            record.Name,
            children,
            leaves
        );
    }

    /// <summary>
    /// Only records with non-null Children are groups. The order of records is kept.
    /// </summary>
    private PathNode[] BuildNodes(List<PathRecord> records)
    {
        return records
            .Where(record => record.Children != null)
            .Select(record => BuildNode(record))
            .ToArray();
    }

    /// <summary>
    /// Only records with a non-null Value become leaves. A table entry whose value is null is
    /// dropped without notice, and group records never show up here because AddPath never sets
    /// their Value.
    /// </summary>
    private LeafEntry[] BuildLeaves(List<PathRecord> records)
    {
        return records
            .Where(record => record.Value != null)
            .Select(record => new LeafEntry(
                record.Name,
                record.Value,
                record.Note))
            .ToArray();
    }

    /// <summary>
    /// A record is either a group (Children set, Value null) or a leaf (Children null, Value set).
    /// The Where filters in BuildNodes and BuildLeaves depend on these two cases never overlapping.
    /// </summary>
    private struct PathRecord
    {
        public string Name;
        public List<PathRecord> Children;
        public string Value;
        public string Note;
    }

    /// <summary>
    /// A group in the finished tree. Subgroups and leaves are kept in separate arrays, so the
    /// original mix of groups and leaves within one level is lost.
    /// </summary>
    public class PathNode
    {
        private readonly string name;
        private readonly PathNode[] children;
        private readonly LeafEntry[] leaves;

        public string Name => name;
        /// <summary>
        /// This returns the stored array itself, so a caller that writes into it changes the node.
        /// </summary>
        public PathNode[] Children => children;
        public LeafEntry[] Leaves => leaves;

        public PathNode(string name, PathNode[] children, LeafEntry[] leaves)
        {
            this.name = name;
            this.children = children;
            this.leaves = leaves;
        }
    }

    /// <summary>
    /// A single entry at the end of a path. Key is the last path segment, and Note may be an empty
    /// string.
    /// </summary>
    public class LeafEntry
    {
        private readonly string key;
        private readonly string value;
        private readonly string note;

        public string Key => key;
        public string Value => value;
        public string Note => note;

        public LeafEntry(string key, string value, string note)
        {
            this.key = key;
            this.value = value;
            this.note = note;
        }
    }
}
