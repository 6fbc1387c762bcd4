/*
 * Declares part of a key-value store class holding a private dictionary from string keys to string
 * values.
 */
using System.Collections.Generic;

internal partial class LookupTable : KeyValueStoreBase {
    private Dictionary<string, string> entries;
}
