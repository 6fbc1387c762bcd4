/*
 * Serializes a table as quote-prefixed metadata lines followed by comma-separated rows, each
 * ending in CRLF. WriteMetadataEntry turns one key/value pair into one or more lines and counts
 * entries in _entryCount, which only serves to require that an Encoding key comes first;
 * WriteMetadata meets that rule by writing Encoding before the rest. WriteRow encodes each field
 * and writes one line. Callers must write all metadata before any row, because CsvReader ends
 * metadata at the first line that does not begin with a quote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal class CsvWriter : IDisposable
{
    private const string EncodingKey = "Encoding";
    private readonly StreamWriter _writer;
    /// <summary>
    /// Counts WriteMetadataEntry calls, not lines written.
    /// </summary>
    private int _entryCount;
    public Stream BaseStream
    {
        get
        {
            return _writer.BaseStream;
        }
    }
    public CsvWriter(Stream stream)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        _writer = new StreamWriter(stream);
        // A fixed CRLF terminator keeps the output identical across platforms.
        _writer.NewLine = "\r\n";
    }
    public void WriteMetadataEntry(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentNullException("key");
        }
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("Key cannot be empty or consist of whitespaces", "key");
        }
        if (key.Contains("\""))
        {
            throw new ArgumentException("Key cannot contain quotation marks", "key");
        }
        // Metadata lines are split on the first ":", so a key containing ":" or &comma; would not
        // read back as the same key.
        if (key.Contains("&comma;") || key.Contains(":"))
        {
            throw new ArgumentException("Key cannot contain the encoded, substitute comma character", "key");
        }
        if (key == "Encoding" && _entryCount != 0)
        {
            throw new InvalidOperationException("The encoding key must be the first one to be written");
        }
        // The value a\,b followed by a newline and c becomes the lines "k":"a&comma;b and "k":"c,
        // which CsvReader merges back into a&comma;b,c.
        string[] parts = value.Replace("\\,", "&comma;").Split('\n');
        StringBuilder builder = new StringBuilder();
        for (int index = 0; index < parts.Length; index++)
        {
            string part = parts[index];
            builder.Append('\"');
            builder.Append(key);
            builder.Append("\":\"");
            builder.Append(part);
            _writer.WriteLine(builder);
            builder.Clear();
        }
        _entryCount++;
    }
    public void WriteMetadata(IReadOnlyDictionary<string, string> metadata)
    {
        string encoding;
        // Writing Encoding first satisfies the ordering rule checked in WriteMetadataEntry,
        // whatever order the dictionary enumerates in.
        bool hasEncoding = metadata.TryGetValue("Encoding", out encoding);
        if (hasEncoding)
        {
            WriteMetadataEntry("Encoding", encoding);
        }
        foreach (KeyValuePair<string, string> entry in metadata)
        {
            bool isOther = entry.Key != "Encoding";
            if (isOther)
            {
                WriteMetadataEntry(entry.Key, entry.Value);
            }
        }
    }
    /// <summary>
    /// A quoted row starts with a quote, so the header row must be written unquoted or CsvReader
    /// would read it as metadata.
    /// </summary>
    public void WriteRow(IEnumerable<string> fields, bool quoted = false)
    {
        if (fields == null)
        {
            throw new ArgumentNullException("fields");
        }
        StringBuilder builder = new StringBuilder();
        int written = 0;
        using (IEnumerator<string> enumerator = fields.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                string field = enumerator.Current;
                bool isNull = field == null;
                if (!isNull)
                {
                    // The post-increment puts a comma before every field except the first; ["a",
                    // "b,c"] gives a,b&comma;c, or "a","b&comma;c" when quoted.
                    bool hasContent = written++ != 0;
                    if (hasContent)
                    {
                        builder.Append(',');
                    }
                    string encoded = field.Replace(",", "&comma;");
                    if (quoted)
                    {
                        builder.Append('"');
                    }
                    builder.Append(encoded);
                    if (quoted)
                    {
                        builder.Append('"');
                    }
                    continue;
                }
                // A null field throws before anything is written, so no partial line reaches the
                // stream.
                throw new ArgumentException("Fields cannot be null", "fields");
            }
        }
        // An empty sequence writes an empty line.
        _writer.WriteLine(builder);
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _writer.Dispose();
        }
    }
}
