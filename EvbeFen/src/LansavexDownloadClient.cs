/*
 * Fetches an ECU version listing and individual ECU files through the DownloadXmlAsync and
 * DownloadDataAsync helpers of WebFileClientBase. Each operation has an overload without a token
 * that forwards CancellationToken.None to the full version. The BaseAddress resource string is the
 * client's base address and is also sent as the project query value.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.LansavexUpdateDownloader;
using RestSharp;

internal class LansavexDownloadClient : WebFileClientBase {
  protected override string BaseAddress {
    get { return ResourceText.GetString(23982); }
  }

  public async Task<LansavexVersionInfo[]> GetVersionsAsync() =>
      await this.GetVersionsAsync(CancellationToken.None);

  public async Task
      < LansavexVersionInfo[] >
      GetVersionsAsync(CancellationToken cancellationToken)
  {
    // The listing request is "vehicles/ecus?project=" followed by BaseAddress, and the XML body is
    // deserialized into a LansavexVersionInfoList.
    LansavexVersionInfoList lansavexVersionInfoList =
        await this.DownloadXmlAsync<LansavexVersionInfoList>("vehicles/ecus?project=" +
                                                        this.BaseAddress,
                                                    cancellationToken);
    return lansavexVersionInfoList.Items;
  }

  /// <summary>
  /// progressHandler is passed through unchanged to DownloadDataAsync.
  /// </summary>
  public async Task<byte[]> DownloadFileAsync(string ecuType, string fileName,
                                              DownloadProgressChangedEventHandler
                                                  progressHandler = null) =>
      await this.DownloadFileAsync(ecuType, fileName, CancellationToken.None, progressHandler);

  /// <summary>
  /// The path is joined from the values exactly as given. For fileName "a.bin" and ecuType "main"
  /// it becomes vehicles/ecus/a.bin?project=&lt;BaseAddress&gt;&amp;type=main.
  /// </summary>
  public async Task
      < byte[] >
      DownloadFileAsync(string ecuType, string fileName, CancellationToken cancellationToken,
                        DownloadProgressChangedEventHandler progressHandler = null) =>
                       await this.DownloadDataAsync(string.Concat(new string[] {
                         "vehicles/ecus/",
                             fileName, "?project=", this.BaseAddress,
                             "&type=", ecuType
                       }),
                                               cancellationToken,
                                               progressHandler);
}
