using System;
using System.Net;
using System.IO;
using EvbeFen;
using System.Threading;

/// <summary>
/// Provides a <see cref="SecureChannelBase"/> implementation that makes request to internet only if
/// data is not cached in local file system.
/// </summary>
internal class CachedFileStore : SecureChannelBase
{
    private readonly ApiClient3 _restApiAdapter;

    public CachedFileStore(string token)
    {
        _restApiAdapter = new ApiClient3 { Token = token };
    }

    /// <summary>
    /// A cached copy always wins; the service is only called on a miss, and whatever it returns is
    /// written to the cache.
    /// </summary>
    public override byte[] ReadBlob(string fileName, string fileExtension)
    {
        string cachedFileName = GetCachedFileName(fileName, fileExtension);
        if (File.Exists(cachedFileName))
        {
           return File.ReadAllBytes(cachedFileName);
        }
        else
        {
           byte[] data;

            try
            {
                // Blocks on the async call, so failures arrive wrapped in AggregateException and
                // are unwrapped below for a readable message.
                data = _restApiAdapter.DownloadFileAsync(fileName, fileExtension, CancellationToken.None).Result;
            }
            catch (Exception ex)
            {
                if (ex is AggregateException ae)
                {
                    ex = ae.InnerException;
                }

                throw WrapException("Error Loading/Caching File", ex);
            }

            try
            {
                File.WriteAllBytes(cachedFileName, data);
            }
            catch
            {
                // The downloaded data is discarded here and the original IO error is lost.
                throw new Exception("Error Caching File to Android File");
            }

            return data;
        }
    }

    /// <summary>
    /// Writes the local copy first; if that fails nothing is uploaded, and an upload failure leaves
    /// the local copy in place.
    /// </summary>
    public override void WriteBlob(string fileName, string fileExtension, byte[] content)
    {
        try
        {              
            string cachedFileName = GetCachedFileName(fileName, fileExtension);
            File.WriteAllBytes(cachedFileName, content);
        }
        catch
        {
            throw new Exception("Unable to cache LANSAVEX data locally");
        }

        try
        {
            _restApiAdapter.UploadFileAsync(fileName, fileExtension, content, CancellationToken.None).Wait();
        }
        catch (Exception ex)
        {
            if (ex is AggregateException ae)
            {
                ex = ae.InnerException;
            }

            throw WrapException("Error Uploading File", ex);
        }
    }

    #region [Private Methods]
    /// <summary>
    /// Returns a new exception that will display an error message with information depending on the provided exception type
    /// </summary>
    /// <param name="message">error message</param>
    /// <param name="ex">exception</param>
    /// <returns></returns>
    private Exception WrapException(string message, Exception ex)
    {
        // Server errors get a fixed message and web errors a support hint; anything else keeps its
        // own message.
        string messageToDisplay = ex.Message;

        if (ex is ApiServerException)
        {
            messageToDisplay = "No file data has been provided";
        }
        else if (ex is WebException webException)
        {
            messageToDisplay = $"EvbeFen Web Service Error: {webException.Message}. Please contact EvbeFen for support";
        }

        return new Exception($"{message}: {messageToDisplay}");
    }

    private string GetCachedFileName(string fileName, string fileExtension)
    {
        string sharedFolder = Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(119024));

        // Creating the folder on every lookup is harmless when it already exists.
        Directory.CreateDirectory(sharedFolder);

        // For example, name "abc" and extension "bin" give abc_bin.file.
        return Path.Combine(sharedFolder, fileName + "_" + fileExtension + ".file");
    }
    #endregion;
}
