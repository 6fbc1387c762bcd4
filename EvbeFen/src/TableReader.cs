/*
 * Reads a table from a stream: a block of prefixed setting lines, then a comma-separated column
 * header, then rows. The constructor parses settings and header at once, so Metadata and Columns
 * are set whenever construction succeeds. ReadRow then returns one split row per call until the
 * stream ends. The private ReadLine counts lines for error messages.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

internal class TableReader : IDisposable
{
    private const char Separator = ',';
    private const string MetadataPrefix = "#";
    private readonly StreamReader reader;
    /// <summary>
    /// One-based number of the last line read, which ReadRow reports in its error messages.
    /// </summary>
    private int lineNumber;

    public IReadOnlyDictionary<string, string> Metadata
    {
        get
        {
            return this.metadata;
        }
        private set
        {
            this.metadata = value;
        }
    }

    private IReadOnlyDictionary<string, string> metadata;

    public string[] Columns
    {
        get
        {
            return this.columns;
        }
        private set
        {
            this.columns = value;
        }
    }

    private string[] columns;

    public TableReader(Stream stream) {
        if (stream == null)
        {
            throw new ArgumentNullException(StringTable.GetString(30067));
        }
        this.reader = new StreamReader(stream);
        this.ReadHeader();
    }

    private void ReadHeader() {
        Dictionary<string, string> settings = new ();

        string line;
        while ((line = this.ReadLine()) != null)
        {
            // The condition holds when the line starts with the setting prefix; the first line
            // that does not start with it is taken as the column header.
            if ((!line.StartsWith(StringTable.GetString(30197), StringComparison.Ordinal) ? 0 : 1) == 0)
            {
                break;
            }

            this.ParseSetting(line, settings);
        }

        // Running out of input while still in the settings block means there is no column header,
        // so the table is rejected.
        if (line == null)
        {
            throw new TableFormatException(StringTable.GetString(30195));
        }

        this.Metadata = settings;
        this.Columns = line.Split(','); 
    }

    public string[] ReadRow() {
        string line = this.ReadLine();
        if (line == null)
        {
            return null;
        }
        if (line.StartsWith(StringTable.GetString(29746), StringComparison.Ordinal))
        {
            throw new TableFormatException(string.Format(StringTable.GetString(29735), this.lineNumber));
        }

        string[] fields = line.Split(',');
        // Each row must split into exactly as many fields as the header: with four columns, a line
        // holding three commas passes and one holding four throws.
        if (fields.Length != this.Columns.Length)
        {
            throw new TableFormatException(string.Format(StringTable.GetString(29807), this.lineNumber));
        }
        return fields;
    }

    private string ReadLine() {
        string line = this.reader.ReadLine();
        if (line != null)
        {
            this.lineNumber++;
        }
        return line;
    }

    private void ParseSetting(string line, Dictionary<string, string> settings) {
        int separatorIndex = line.IndexOf(StringTable.GetString(29919), StringComparison.Ordinal);
        if (separatorIndex == -1)
        {
            return;
        }
        // The key and value positions are fixed offsets: with the separator at index 6, the key is
        // characters 1 to 5 and the value starts at index 8.
        string key = line.Substring(1, separatorIndex - 1);
        string value = line.Substring(separatorIndex + 2);
        string existing;
        // A repeated key is joined onto its earlier value rather than replacing it.
        if ((settings.TryGetValue(key, out existing) ? 0 : 1) == 0)
        {
            value = string.Concat(existing,StringTable.GetString(29916),value);
        }
        settings[key] = value;
    }

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
        if ((disposing ? 0 : 1) == 0)
        {
            // Disposing the StreamReader also disposes the stream passed to the constructor.
            this.reader.Dispose();
        }
    }
}
