using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

internal partial class ApiClient3
{
    /// <summary>
    /// Hashes the file on a thread-pool thread so the caller is not blocked. Throws if the file
    /// cannot be opened for reading.
    /// </summary>
    async Task<string> GetSHAsync(string filePath)
    {
        return await System.Threading.Tasks.Task.Run(() =>
        {
            string sha;
            // Disposing the stream releases the file handle once hashing ends, even on failure.
            using (System.IO.Stream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                SHA256 sha256 = new SHA256Managed();
                byte[] checksum = sha256.ComputeHash(fileStream);
                // BitConverter gives uppercase hex pairs joined by a separator. Removing the
                // separator and lowercasing yields a 64-character string.
                sha = BitConverter.ToString(checksum).Replace(StringTable.GetString(17161), "").ToLower();
            }
            return sha;
        });
    }

    /// <summary>
    /// Same digest format as the file overload, computed over an in-memory array.
    /// </summary>
    async Task<string> GetSHAAsync(byte[] bytes)
    {
        return await System.Threading.Tasks.Task.Run(() =>
        {
            SHA256 sha256 = new SHA256Managed();
            byte[] checksum = sha256.ComputeHash(bytes);
            return BitConverter.ToString(checksum).Replace(StringTable.GetString(23783), "").ToLower();
        });
    }

    // The names the other parts call: a file's or a buffer's digest travels beside the uploaded
    // file, and a text file is sent as a form field.
    Task<string> PostRequestAsync(string filePath) => GetSHAsync(filePath);

    Task<string> UploadBinaryAsync(byte[] bytes) => GetSHAAsync(bytes);

    Task<string> ReadTextAsync(string filePath) => File.ReadAllTextAsync(filePath);
}
