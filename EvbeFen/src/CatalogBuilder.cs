/*
 * Turns a fixed table of (path, value, label) rows into a read-only tree of catalog nodes.
 * BuildCatalog splits each path with a separator from ResourceText. AddPath threads the parts into
 * a mutable tree of PathEntry items, reusing branches that FindBranch finds. BuildNodes and
 * BuildEntries then copy that tree into CatalogNode and CatalogEntry arrays. The working list
 * exists only for one call, so each call builds a fresh tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class CatalogBuilder {
	public CatalogBuilder.CatalogNode BuildCatalog() {
		List<CatalogBuilder.PathEntry> list = new List<CatalogBuilder.PathEntry>();
		(string, string, string)[] rows = this.definitions;
		for (int i = 0; i < rows.Length; i++) {
			(string, string, string) row = rows[i];
			// StringSplitOptions.None keeps empty segments, so a doubled or trailing separator
			// yields an empty-named branch or leaf instead of being dropped.
			string[] parts = row.Item1.Split(ResourceText.GetString(21987), StringSplitOptions.None);
			this.AddPath(list, 0, parts, row.Item2, row.Item3);
		}
		// The root has an empty name; its children come from top-level branches and its entries
		// from top-level leaves, both in definition order.
		return new CatalogBuilder.CatalogNode("", this.BuildNodes(list), this.BuildEntries(list));
	}

	/// <summary>
	/// Places one row recursively, with depth indexing the part being handled and the last part
	/// becoming a leaf. For parts [a, b, c], depth 0 finds or adds branch a, depth 1 finds or adds
	/// branch b inside it, and depth 2 adds leaf c with the value and label.
	/// </summary>
	private void AddPath(List<CatalogBuilder.PathEntry> entries, int depth, string[] parts, string value, string label) {
		if (parts.Length == 0) {
			return;
		}
		// Leaves are never merged, so two rows with the same full path give two sibling leaves
		// with the same name.
		if (depth + 1 == parts.Length) {
			entries.Add(new CatalogBuilder.PathEntry {
				Name = parts[parts.Length - 1],
				Value = value,
				Label = label
			});
			return;
		}
		string name = parts[depth];
		int index = this.FindBranch(entries, name);
		List<CatalogBuilder.PathEntry> children;
		if (index != -1) {
			// PathEntry is a struct, so this reads a copy, but Children is a shared list
			// reference, so adding to it still updates the stored branch.
			children = entries[index].Children;
		} else {
			children = new List<CatalogBuilder.PathEntry>();
			entries.Add(new CatalogBuilder.PathEntry {
				Name = name,
				Children = children
			});
		}
		this.AddPath(children, depth + 1, parts, value, label);
	}

	/// <summary>
	/// Only branches (Children set) match, so a leaf never gets reused as a branch even when it
	/// shares the name; returns -1 if none matches.
	/// </summary>
	private int FindBranch(List<CatalogBuilder.PathEntry> entries, string name) {
		for (int i = 0; i < entries.Count; i++) {
			CatalogBuilder.PathEntry entry = entries[i];
			if (entry.Name == name && entry.Children != null) {
				return i;
			}
		}
		return -1;
	}

	private CatalogBuilder.CatalogNode[] BuildNodes(List<CatalogBuilder.PathEntry> entries) {
		// Entries with Children become child nodes, built depth-first; leaves are skipped here.
		return (from a in entries
		where a.Children != null
		select new CatalogBuilder.CatalogNode(a.Name, this.BuildNodes(a.Children), this.BuildEntries(a.Children))).ToArray<CatalogBuilder.CatalogNode>();
	}

	private CatalogBuilder.CatalogEntry[] BuildEntries(List<CatalogBuilder.PathEntry> entries) {
		// Only entries with a non-null Value are kept, which excludes branches and any leaf whose
		// value is null; empty labels are kept.
		return (from a in entries
		where a.Value != null
		select new CatalogBuilder.CatalogEntry(a.Name, a.Value, a.Label)).ToArray<CatalogBuilder.CatalogEntry>();
	}

	/// <summary>
	/// Each row is path, value, label; several rows share the same value and label pair.
	/// </summary>
	private (string, string, string)[] definitions = new (string, string, string)[] {
		(ResourceText.GetString(21989), ResourceText.GetString(21975), ResourceText.GetString(21956)),
		(ResourceText.GetString(21948), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(21889), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(21854), ResourceText.GetString(21798), ResourceText.GetString(21783)),
		(ResourceText.GetString(21775), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(23235), ResourceText.GetString(23193), ""),
		(ResourceText.GetString(23188), ResourceText.GetString(21975), ResourceText.GetString(21956)),
		(ResourceText.GetString(23175), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(23149), ResourceText.GetString(21798), ResourceText.GetString(21783)),
		(ResourceText.GetString(23114), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(23079), ResourceText.GetString(23050), ResourceText.GetString(23547)),
		(ResourceText.GetString(23533), ResourceText.GetString(23504), ResourceText.GetString(23489)),
		(ResourceText.GetString(23477), ResourceText.GetString(23448), ResourceText.GetString(23433)),
		(ResourceText.GetString(23423), ResourceText.GetString(23394), ResourceText.GetString(23433)),
		(ResourceText.GetString(23376), ResourceText.GetString(23358), ResourceText.GetString(23340)),
		(ResourceText.GetString(23312), ResourceText.GetString(23394), ResourceText.GetString(23433)),
		(ResourceText.GetString(22762), ResourceText.GetString(22730), ResourceText.GetString(22705)),
		(ResourceText.GetString(22697), ResourceText.GetString(22666), ResourceText.GetString(22641)),
		(ResourceText.GetString(22635), ResourceText.GetString(21975), ResourceText.GetString(21956)),
		(ResourceText.GetString(22623), ResourceText.GetString(21926), ResourceText.GetString(21911)),
		(ResourceText.GetString(22587), ResourceText.GetString(22580), ""),
		(ResourceText.GetString(22574), ResourceText.GetString(22580), ""),
		(ResourceText.GetString(22555), ResourceText.GetString(22580), ""),
		(ResourceText.GetString(22549), ResourceText.GetString(23024), ""),
		(ResourceText.GetString(23000), ResourceText.GetString(22978), ""),
		(ResourceText.GetString(22953), ResourceText.GetString(22934), ""),
		(ResourceText.GetString(22897), ResourceText.GetString(22877), "")
	};

	public class CatalogNode {
		public string Name { get; }

		public CatalogBuilder.CatalogNode[] Children { get; }

		public CatalogBuilder.CatalogEntry[] Entries { get; }

		public CatalogNode(string name, CatalogBuilder.CatalogNode[] children, CatalogBuilder.CatalogEntry[] entries) {
			this.Name = name;
			this.Children = children;
			this.Entries = entries;
		}
	}

	public class CatalogEntry {
		public string Key { get; }

		public string Value { get; }

		public string Label { get; }

		public CatalogEntry(string key, string value, string label) {
			this.Key = key;
			this.Value = value;
			this.Label = label;
		}
	}

	/// <summary>
	/// A branch has Children and a null Value; a leaf has Value and Label and null Children.
	/// </summary>
	private struct PathEntry {
		public string Name;
		public List<CatalogBuilder.PathEntry> Children;
		public string Value;
		public string Label;
	}
}
