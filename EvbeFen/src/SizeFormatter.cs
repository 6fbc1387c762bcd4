using System;

internal static class SizeFormatter
{
    private static readonly String[] sizes = { "B", "kB", "MB", "GB", "TB", "PB", "EB" };
    public static string FormatByteSize(ulong bytes)
    {
        if (bytes == 0) return "0 B";
        // order is the largest power of 1024 not above bytes. For example, 1536 gives order 1 and
        // "1.5 kB".
        int order = (int)Math.Floor(Math.Log(bytes, 1024));
        double adjustedSize = Math.Round(bytes / Math.Pow(1024, order), 1);
        return $"{adjustedSize} {sizes[order]}";
    }

    /// <summary>
    /// Adds "s" for every count except one, including zero.
    /// </summary>
    public static string AppendSuffix(string text, int count)
    {
        if (String.IsNullOrWhiteSpace(text))
            throw new ArgumentException("String cannot be null or whitespace.", nameof(text));
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be smaller than zero.");
        if (count == 1) return text;
        return text + 's';
    }

    // The other names callers use for these two.
    public static string Format(ulong bytes) => FormatByteSize(bytes);
    public static string FormatSize(ulong bytes) => FormatByteSize(bytes);
    public static string FormatFileSizeNumbers(ulong bytes) => FormatByteSize(bytes);
    public static string FormatBytes(ulong bytes) => FormatByteSize(bytes);
    public static string Normal(ulong bytes) => FormatByteSize(bytes);
    public static string ToHumanReadableSize(ulong bytes) => FormatByteSize(bytes);
    public static string Format(string text, int count) => AppendSuffix(text, count);
    public static string FormatCount(string text, int count) => AppendSuffix(text, count);
}
