/*
 * Keeps string values keyed by string, extending the base store type.
 */
using System.Collections.Generic;

internal partial class KeyValueCache : KeyValueStoreBase
{
	/// <summary>
	/// Only the reference is readonly; the dictionary's contents can still change.
	/// </summary>
	private readonly Dictionary<string, string> entries;

}
