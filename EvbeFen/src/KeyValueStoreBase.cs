/*
 * Stores string key-value entries merged in batches, where later values win, and returns an empty
 * string for missing keys.
 */
using System;
using System.Collections.Generic;

internal abstract class KeyValueStoreBase
{
    protected void MergeEntries(Dictionary<string, string> headers)
    {

        if (this.clientHeaders.Count == 0)
        {
            // The caller's dictionary is adopted by reference, not copied, so later merges write
            // into it.
            this.clientHeaders = headers;
        }
        else
        {

            foreach (KeyValuePair<string, string> param in headers)
            {
                // The indexer overwrites existing keys instead of throwing on duplicates.
                this.clientHeaders[param.Key] = param.Value;
            }
        }
    }

    public string GetValueOrEmpty(string key)
    {
        if (!this.clientHeaders.TryGetValue(key, out var res))
            res = String.Empty;

        return res;
    }

    private Dictionary<string, string> clientHeaders = new Dictionary<string, string>();
}
