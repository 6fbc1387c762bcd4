/*
 * Loads quote-prefixed "key":"value lines from a file into the Values dictionary, using the same
 * line format as CsvWriter metadata. The constructor reads the file at once and stops at the first
 * line that does not start with a quote. PurgeMatchingLines persists Values: it writes them as
 * entry lines to a temporary file, appends every original line that is not an entry, then replaces
 * the original file with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal class IniFile
{
    private string _path;
    private Dictionary<string, string> _values;
    public Dictionary<string, string> Values
    {
        get
        {
            return _values;
        }
        set
        {
            _values = value;
        }
    }
    /// <summary>
    /// The file must exist at construction; the reader is closed before the constructor returns.
    /// </summary>
    public IniFile(string path)
    {
        _path = path;
        using StreamReader reader = new StreamReader(path);
        Load(reader);
    }
    public void PurgeMatchingLines()
    {
        string baseName = Path.GetFileNameWithoutExtension(_path);
        string tempFilePath = Path.Combine(Path.GetTempPath(),
            string.Format("{0}_Dictionary.txt", baseName));
        using (StreamWriter writer = new StreamWriter(tempFilePath))
        {
            writer.NewLine = "\r\n";
            using (StreamReader reader = new StreamReader(_path))
            {
                // Current values go first, so the entries come before the copied lines and Load
                // finds them on the next read; entry lines found anywhere in the original are
                // dropped.
                WriteValues(writer);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    bool isEntry = line.StartsWith("\"", StringComparison.InvariantCulture);
                    if (!isEntry)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
        // Both files are closed by this point, before the original is deleted and the temporary
        // file is moved into its place.
        File.Delete(_path);
        File.Move(tempFilePath, _path);
    }
    private void Load(StreamReader reader)
    {
        Values = new Dictionary<string, string>();
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            bool isEntry = line.StartsWith("\"", StringComparison.InvariantCulture);
            if (!isEntry)
            {
                break;
            }
            int separatorIndex = line.IndexOf("\":\"", StringComparison.InvariantCulture);
            if (separatorIndex == -1)
            {
                // A quote-prefixed line without the separator is skipped rather than ending the
                // entries.
                continue;
            }
            // Given "a":"b, the key is a and the value is b.
            string key = line.Substring(1, separatorIndex - 1);
            string value = line.Substring(separatorIndex + 3);
            string existing;
            if (Values.TryGetValue(key, out existing))
            {
                // A repeated key is merged into one value joined by commas, so "k":"x then "k":"y
                // loads as x,y.
                value = existing + "," + value;
            }
            Values[key] = value;
        }
    }
    private void WriteValues(StreamWriter writer)
    {
        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, string> entry in Values)
        {
            // Each newline-separated part becomes its own line, and an escaped comma is stored as
            // &comma;.
            string[] parts = entry.Value.Replace("\\,", "&comma;").Split('\n');
            for (int index = 0; index < parts.Length; index++)
            {
                string part = parts[index];
                builder.Append("\"");
                builder.Append(entry.Key);
                builder.Append("\":\"");
                builder.Append(part);
                writer.WriteLine(builder);
                builder.Clear();
            }
        }
    }
}
