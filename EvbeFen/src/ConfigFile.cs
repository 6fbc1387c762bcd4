/*
 * Keeps key/value settings as prefixed lines at the top of a text file. The constructor opens the
 * file and Load fills Values from the leading run of prefixed lines. Save builds a temporary copy:
 * WriteHeader writes the current Values as prefixed lines, every unprefixed line of the original
 * follows them, and the copy then replaces the original file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

internal class ConfigFile {
    private readonly string filePath;
    private Dictionary<string, string> values;

    public Dictionary<string, string> Values {
        get
        {
            return this.values;
        }
        set
        {
            this.values = value;
        }
    }

    public ConfigFile(string path) {
        this.filePath = path;

        // Opening the file here means a missing path fails construction; the finally block
        // disposes the reader even when Load throws.
        StreamReader reader = new (path);
        try
        {
            this.Load(reader);
        }
        finally
        {
            if (reader != null)
            {
                reader.Dispose();
            }
        }
    }

    public void Save() {
        string fileName = Path.GetFileNameWithoutExtension(this.filePath);
        string tempDirectory = Path.GetTempPath();
        // The temporary name is the file name without its extension plus a fixed suffix, so a path
        // ending in app.ini gives app followed by that suffix inside the temp directory.
        string tempPath = Path.Combine(tempDirectory, string.Concat(fileName, StringTable.GetString(30683)));

        StreamWriter tempWriter = new StreamWriter(tempPath);
        tempWriter.NewLine = StringTable.GetString(30227);
        using (StreamWriter writer = tempWriter)
        {
            using (StreamReader reader = new StreamReader(this.filePath))
            {
                this.WriteHeader(writer);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Prefixed lines are dropped wherever they appear, not only at the top,
                    // because WriteHeader has already written the settings from Values.
                    if (!line.StartsWith(StringTable.GetString(29986), StringComparison.Ordinal))
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
        // The original is deleted first because File.Move throws when the destination already
        // exists.
        File.Delete(this.filePath);
        File.Move(tempPath, this.filePath);
    }

    private void Load(StreamReader reader) {
        this.Values = new Dictionary<string, string>();

        string line;
        while ((line = reader.ReadLine()) != null)
        {
            // Only the leading block is read: the first line without the prefix ends the loop, so
            // any prefixed lines after it are ignored.
            if (!line.StartsWith(StringTable.GetString(29986), StringComparison.Ordinal))
            {
                break;
            }
            int separatorIndex = line.IndexOf(StringTable.GetString(29984), StringComparison.Ordinal);
            if (separatorIndex == -1)
            {
                continue;
            }
            // The key skips the prefix and the value the separator: with a one-character prefix and a
            // two-character separator at index 5, the key is characters 1 to 4 and the value starts at index 7.
            string key = line.Substring(StringTable.GetString(29986).Length, separatorIndex - StringTable.GetString(29986).Length);
            string value = line.Substring(separatorIndex + StringTable.GetString(29984).Length);
            string existing;
            // A repeated key does not overwrite its earlier value; the two values are joined with
            // the string from entry 29975.
            if (this.Values.TryGetValue(key, out existing))
            {
                value = string.Concat(existing, StringTable.GetString(29975), value);
            }
            this.Values[key] = value;
        }
    }

    private void WriteHeader(StreamWriter writer) {
        StringBuilder builder = new ();
        using (Dictionary<string, string>.Enumerator enumerator = this.Values.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, string> entry = enumerator.Current;
                // After the replacement the value is split on newline characters, so a value with
                // two line breaks becomes three prefixed lines with the same key, and an empty
                // value still yields one line.
                string[] lines = entry.Value.Replace(StringTable.GetString(29991), StringTable.GetString(29988)).Split('\n');
                foreach (string line in lines)
                {
                    builder.Clear();
                    builder.Append(StringTable.GetString(29986));
                    builder.Append(entry.Key);
                    builder.Append(StringTable.GetString(29984));
                    builder.Append(line);
                    writer.WriteLine(builder);
                }
            }
        }
    }
}
