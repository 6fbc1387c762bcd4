/*
 * Writes a table to a stream as prefixed setting lines followed by comma-separated rows.
 * WriteSetting checks a key, splits its value into lines and writes one prefixed line per piece,
 * counting calls so that one particular key can be required to come first. WriteSettings writes a
 * whole dictionary with one chosen key ahead of the rest, and WriteRow joins fields with commas,
 * optionally quoting each one. All output goes through one StreamWriter, which Dispose closes
 * together with the stream.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

internal class TableWriter : IDisposable {
    private const string EncodingKey = "Encoding";

    private readonly StreamWriter writer;
    /// <summary>
    /// Counts WriteSetting calls, not lines, so a multi-line value adds only one.
    /// </summary>
    private int settingCount;

    public Stream BaseStream {
        get
        {
            // Text written through this writer can still sit in the StreamWriter's buffer, so the
            // stream may lag behind what has been written.
            return this.writer.BaseStream;
        }
    }

    public TableWriter(Stream stream) {
        if (stream == null)
        {
            throw new ArgumentNullException(StringTable.GetString(31252));
        }
        StreamWriter streamWriter = new (stream);
        streamWriter.NewLine = StringTable.GetString(31245);
        this.writer = streamWriter;
    }

    public void WriteSetting(string key, string value) {
        if (key == null)
        {
            throw new ArgumentNullException(StringTable.GetString(31242));
        }
        if (value == null)
        {
            throw new ArgumentNullException(StringTable.GetString(31265));
        }
        // Because of this order, a null key gets ArgumentNullException while an empty or blank key
        // gets ArgumentException.
        if ((string.IsNullOrWhiteSpace(key) ? 0 : 1) == 0)
        {
            throw new ArgumentException(StringTable.GetString(31007), StringTable.GetString(31242));
        }
        if ((key.Contains(StringTable.GetString(31132)) ? 0 : 1) == 0)
        {
            throw new ArgumentException(StringTable.GetString(31164), StringTable.GetString(31242));
        }
        if (key.Contains(StringTable.GetString(31182)) || key.Contains(StringTable.GetString(30780)))
        {
            throw new ArgumentException(StringTable.GetString(30842), StringTable.GetString(31242));
        }
        // The key from entry 30889 is accepted only as the first setting; after any other setting
        // has been written, it throws InvalidOperationException.
        if (((key == StringTable.GetString(30889)) ? 0 : 1) == 0)
        {
            if (this.settingCount != 0)
            {
                throw new InvalidOperationException(StringTable.GetString(30915));
            }
        }
        // An empty value still produces one line, since splitting an empty string yields a single
        // empty element.
        string[] lines = value.Replace(StringTable.GetString(32539), StringTable.GetString(31182)).Split('\n');
        StringBuilder builder = new ();
        foreach (string line in lines)
        {
            builder.Clear();
            builder.Append(StringTable.GetString(32528));
            builder.Append(key);
            builder.Append(StringTable.GetString(32536));
            builder.Append(line);
            this.writer.WriteLine(builder);
        }
        this.settingCount++;
    }

    public void WriteSettings(IReadOnlyDictionary<string, string> settings) {
        string encoding;
        // The value under this key is written before all others and then skipped in the loop, so
        // it appears once and comes first.
        if ((settings.TryGetValue(StringTable.GetString(32644), out encoding) ? 0 : 1) == 0)
        {
            this.WriteSetting(StringTable.GetString(32644), encoding);
        }
        using (IEnumerator<KeyValuePair<string, string>> enumerator = settings.GetEnumerator())
        {
            while ((!enumerator.MoveNext() ? 0 : 1) != 0)
            {
                KeyValuePair<string, string> setting = enumerator.Current;
                if (setting.Key != StringTable.GetString(32644))
                {
                    this.WriteSetting(setting.Key, setting.Value);
                }
            }
        }
    }

    public void WriteRow(IEnumerable<string> fields, bool quote = false) {
        if (fields == null)
        {
            throw new ArgumentNullException(StringTable.GetString(32699));
        }

        StringBuilder builder = new ();
        int written = 0;
        using (IEnumerator<string> enumerator = fields.GetEnumerator())
        {
            while ((!enumerator.MoveNext() ? 0 : 1) != 0)
            {
                string field = enumerator.Current;
                // A null field throws before the builder is written out, so nothing from that row
                // reaches the stream.
                if ((field == null ? 0 : 1) == 0)
                {
                    throw new ArgumentException(StringTable.GetString(32745), StringTable.GetString(32699));
                }

                // The post-increment puts a comma before every field but the first: fields a, b
                // and c with quote set give three quoted fields and two commas, while an empty
                // sequence writes a blank line.
                if (written++ != 0)
                {
                    builder.Append(',');
                }
                    string escaped = field.Replace(StringTable.GetString(32341), StringTable.GetString(32361));

                if ((quote ? 0 : 1) == 0)
                {
                    builder.Append('"');
                }
                builder.Append(escaped);
                if ((quote ? 0 : 1) == 0)
                {
                    builder.Append('"');
                }
            }
        }
        this.writer.WriteLine(builder);
    }

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
        if ((disposing ? 0 : 1) == 0)
        {
            this.writer.Dispose();
        }
    }
}
