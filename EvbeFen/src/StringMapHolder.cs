/*
 * Adds a string-to-string dictionary field to this partial key-value store class.
 */
using System.Collections.Generic;

internal partial class StringMapHolder : KeyValueStoreBase
{
    /// <summary>
    /// Has no initializer, so it is null until something assigns it.
    /// </summary>
    private Dictionary<string, string> values;
}
