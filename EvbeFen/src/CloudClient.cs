/*
 * Fetches a per-product file listing and file bytes over HTTP. GetFilesAsync deserializes the XML
 * body returned by the inherited GetResponseAsync into a FileList and returns its entries.
 * DownloadFileAsync builds a product/hardware/software/version path relative to BaseUrl and
 * downloads it with a WebClient. The overloads without a token pass CancellationToken.None.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

class CloudClient : DownloaderBase
{
    /// <summary>
    /// The trailing slash makes relative download paths append after ECU/ instead of replacing the
    /// last path segment.
    /// </summary>
    protected override string BaseUrl => StringTable.GetString(17257) + DefaultAccept + "ECU/";
    
    public async Task<FileEntry[]> GetFilesAsync(string productCode)
    {
		return await GetFilesAsync(productCode, CancellationToken.None);
    }

    public async Task<FileEntry[]> GetFilesAsync(string productCode, CancellationToken cancellationToken)
    {
        var response = await GetResponseAsync(productCode, cancellationToken);

        var serializer = new XmlSerializer(typeof(FileList));
        var xml = response.Content;
        // If the root element is not Files or the XML is malformed, Deserialize throws
        // InvalidOperationException.
        var files = ((FileList)serializer.Deserialize(new System.IO.StringReader(xml))).Items;

        return files;
    }

    public async Task<byte[]> DownloadFileAsync(string productCode, string hardwareId, string softwareId, int version, DownloadProgressChangedEventHandler progressChanged = null)
    {
        return await DownloadFileAsync(productCode, hardwareId, softwareId, version, CancellationToken.None, progressChanged);
    }

    public async Task<byte[]> DownloadFileAsync(string productCode, string hardwareId, string softwareId, int version, CancellationToken cancellationToken, DownloadProgressChangedEventHandler progressChanged = null )
    {
        // Example: product A1, hardware H2, software S3 and version 4 give A1/H2/S3/4, which the
        // WebClient resolves against BaseUrl.
        var relativeUri = new Uri($"{productCode}/{hardwareId}/{softwareId}/{version}", UriKind.RelativeOrAbsolute);

        var webClient = new WebClient();
        webClient.BaseAddress = BaseUrl;

        if (progressChanged != null)
            webClient.DownloadProgressChanged += progressChanged;
        
        // With no token supplied, no cancel callback is registered; otherwise cancelling the token
        // ends the pending download.
        if (cancellationToken != CancellationToken.None)
            cancellationToken.Register(() => { webClient.CancelAsync();  });

        return await webClient.DownloadDataTaskAsync(relativeUri);
    }
}

[XmlRoot("Files")]
public class FileList
{
    [XmlElement("File")]
    public FileEntry[] Items { get; set; } = new FileEntry[0];
}

public class FileEntry
{
    public static string FormatTypeName => "Flash.ecu";

    public static string FormatVersionName => "Recovery.ecu";

    [XmlElement("Version")]
    public string Version { get; set; }

    [XmlAttribute("type")]
    public string Type { get; set; }
}
