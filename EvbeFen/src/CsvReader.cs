/*
 * Parses a stream in the layout CsvWriter produces. The constructor consumes every leading line
 * that starts with a quote as a key/value metadata entry, then takes the first other line as the
 * header row, so Metadata and Headers are set before any ReadRow call. ReadRow then returns one
 * comma-split data row per call and checks its field count against the header. All reads go
 * through ReadLineCounted, which keeps a running line count for error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads a table as CsvWriter writes it: quoted "key":"value metadata lines, then one header row,
/// then data rows.
/// </summary>
internal class CsvReader : IDisposable
{
    private const char Separator = ',';
    private const string CommentPrefix = "#";
    private readonly StreamReader _reader;
    /// <summary>
    /// Count of lines read so far, so right after a line is read it equals that line's 1-based
    /// position.
    /// </summary>
    private int _lineNumber;
    private IReadOnlyDictionary<string, string> _metadata;
    private string[] _headers;
    public IReadOnlyDictionary<string, string> Metadata
    {
        get
        {
            return _metadata;
        }
        private set
        {
            _metadata = value;
        }
    }
    public string[] Headers
    {
        get
        {
            return _headers;
        }
        private set
        {
            _headers = value;
        }
    }
    public CsvReader(Stream stream)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        _reader = new StreamReader(stream);
        // Reading here means construction throws when the stream ends before any header row.
        ReadHeader();
    }
    private void ReadHeader()
    {
        Dictionary<string, string> metadata = new Dictionary<string, string>();
        string line;
        while ((line = ReadLineCounted()) != null)
        {
            bool isMetadata = line.StartsWith("\"", StringComparison.InvariantCulture);
            if (!isMetadata)
            {
                break;
            }
            string metadataLine = line;
            Dictionary<string, string> target = metadata;
            ParseMetadataLine(metadataLine, target);
        }
        if (line == null)
        {
            throw new Exception("Unexpected EOF in special split list");
        }
        Metadata = metadata;
        // The header is split on every comma; an empty line here yields a single empty header
        // name.
        Headers = line.Split(',');
    }
    public string[] ReadRow()
    {
        string line = ReadLineCounted();
        if (line == null)
        {
            return null;
        }
        string[] fields = line.Split(',');
        // A row like a,b under a three-column header fails here, and the message names that row's
        // line.
        bool lengthMismatch = fields.Length != Headers.Length;
        if (lengthMismatch)
        {
            throw new Exception(string.Format("Invalid split list at line {0}", _lineNumber));
        }
        // Fields are returned as split, so any &comma; or quotes written by CsvWriter stay in the
        // text.
        return fields;
    }
    private string ReadLineCounted()
    {
        string line = _reader.ReadLine();
        bool hasLine = line != null;
        if (hasLine)
        {
            _lineNumber++;
        }
        return line;
    }
    private void ParseMetadataLine(string line, Dictionary<string, string> metadata)
    {
        int separatorIndex = line.IndexOf("\":\"", StringComparison.InvariantCulture);
        if (separatorIndex == -1)
        {
            return;
        }
        // For the line "k":"v the separator sits at index 2, so the key is Substring(1, 1), which
        // is k, and the value starts at index 5.
        string key = line.Substring(1, separatorIndex - 1);
        string value = line.Substring(separatorIndex + 3);
        string existing;
        bool isNew = !metadata.TryGetValue(key, out existing);
        if (!isNew)
        {
            value = existing + "," + value;
        }
        metadata[key] = value;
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
            _reader.Dispose();
        }
    }
}
