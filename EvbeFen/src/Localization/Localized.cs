using System.Collections.Generic;

namespace Localization
{
    /// <summary>
    /// Messages looked up by key.
    /// </summary>
    internal static class Localized
    {
        internal static readonly IReadOnlyDictionary<string, string> Constants = new Dictionary<string, string>
        {
            ["RangeBlobWasEmpty"] = "The memory image holds no range.",
            ["RangeBlobWasFragmented"] = "The memory image holds more than one range.",
            ["RequestedDataSizeMustBeInSingleRange"] = "The requested data must lie within a single range.",
            ["RequestedDataNotInRanges"] = "The requested data is not in any range.",
        };
    }
}
