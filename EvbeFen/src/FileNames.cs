using System;
using System.IO;

internal static class FileNames
{
    /// <summary>
    /// Writes every line with newLine as its ending. The last line always gets one, even when the
    /// source had none.
    /// </summary>
    public static void CopyLinesWithNewLine(string sourcePath, string targetPath, string newLine)
    {
        using StreamReader streamReader = new StreamReader(sourcePath);
        using StreamWriter streamWriter = new StreamWriter(targetPath);
        streamWriter.NewLine = newLine;
        string value;
        while ((value = streamReader.ReadLine()) != null)
        {
            streamWriter.WriteLine(value);
        }
    }

    /// <summary>
    /// Only these nine characters become underscores. All other characters are kept.
    /// </summary>
    public static string SanitizeFileName(string name)
    {
        char[] array = new char[9] { '/', '\\', '?', '*', ':', '|', '"', '<', '>' };
        for (int i = 0; i < array.Length; i++)
        {
            char oldValue = array[i];
            name = name.Replace(oldValue, '_');
        }
        return name;
    }
}
