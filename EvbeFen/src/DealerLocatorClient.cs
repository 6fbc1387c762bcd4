using System;
using System.Collections.Generic;
using EvbeFen.WebApi.DealerLocator;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;
using System.IO.Compression;

namespace EvbeFen.WebApi.DealerLocator;

class DealerLocatorClient : WebFileClientBase
{
    // The server's address (ServerSetting); the code held a build flag's name here, which is no address.
    protected override string BaseAddress { get { return ServerSetting.Address; } }
    public bool IsEnabled { get { return enableServerCaching; } set { enableServerCaching = value; } }

    private bool enableServerCaching = true;

    private static Dictionary<UInt32, Dongle> donglesCache = new Dictionary<uint, Dongle>();
    private static Dictionary<int, Dealer> dealerCache = new Dictionary<int, Dealer>();
    private static Dictionary<int, byte[]> imageCache = new Dictionary<int, byte[]>();


    public async Task<Dealer[]> FetchDealersAsync()
    {
        var d = await FetchDealersAsync(CancellationToken.None);
        return d;
    }

    public async Task<Dealer[]> FetchDealersAsync(CancellationToken token)
    {
        var d = (await this.GetDealersAsync(PrepareRequest(HttpMethod.Get, "dealers"), token).ConfigureAwait(false)).Items;
#if !DEBUG
        try
        {
            dealerCache.Clear();
            foreach (var x in d)
            {
                dealerCache.Add(x.DealerCode, x);
            }
        }
        catch
        {

        }
#endif
        return d;
    }

    public async Task<Dealer[]> FetchDealersAsync(int country)
    {
        var d = await FetchDealersAsync(country, CancellationToken.None);
        return d;
    }

    public async Task<Dealer[]> FetchDealersAsync(int country, CancellationToken token)
    {
        var d = (await this.GetDealersAsync(PrepareRequest(HttpMethod.Get, "dealers/{country}", new Dictionary<string, object>()
        {
        {
            "country",
            country
        }
        }), token).ConfigureAwait(false)).Items;
        return d;
    }

    public async Task<Product[]> FetchProductsAsync()
            {
                var result = await this.FetchProductsAsync(CancellationToken.None);
                return result;
            }
    
            public async Task<Product[]> FetchProductsAsync(CancellationToken token)
            {
                var result = (await this.GetProductsAsync(this.PrepareRequest(System.Net.Http.HttpMethod.Get, "products", null), token).ConfigureAwait(false)).Items;
                return result;
            }
    
            public async Task<Dealer> FetchDealerAsync(int id)
            {
                var result = await this.FetchDealerAsync(id, CancellationToken.None);
                return result;
            }
    
            public async Task<Dealer> FetchDealerAsync(int id, CancellationToken token)
            {
                var result = await this.GetDealerAsync(this.PrepareRequest(System.Net.Http.HttpMethod.Get, "dealers/{id}", new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {
                            "id",
                            id
                        }
                    }), token).ConfigureAwait(false);
#if !DEBUG
                try
        {
                    dealerCache.Add(id, result);
                    dealerCache[id] = result;
                }
                catch
                {

                }
#endif
                return result;
            }

            public bool TryGetDealer(int id, out Dealer dealer)
            {
                return dealerCache.TryGetValue(id, out dealer);
            }

            public async Task<byte[]> FetchDocumentAsync(int id)
            {
                var d = await this.FetchDocumentAsync(id, CancellationToken.None);
                return d;
            }
    
            public async Task<byte[]> FetchDocumentAsync(int id, CancellationToken token)
            {
                var d = await this.GetAvatarImageAsync(this.PrepareRequest(System.Net.Http.HttpMethod.Get, "dealers/{id}/avatarImage", new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {
                            "id",
                            id
                        }
                    }), token).ConfigureAwait(false);
#if !DEBUG
                try
        {
                    imageCache.Add(id, d);
                    imageCache[id] = d;
                }
                catch
                {

                }
#endif
                return d;
            }
            public bool TryGetDocument(int id, out byte[] data)
            {
                return imageCache.TryGetValue(id, out data);
            }
            public async Task<Dongle> FetchDongleAsync(UInt32 serialNumber)
            {
                var d = await this.FetchDongleAsync(serialNumber, CancellationToken.None);
                return d;
            }
    
            public async Task<Dongle> FetchDongleAsync(UInt32 serialNumber, CancellationToken token)
            {
                var d = await this.GetDongleAsync(this.PrepareRequest(System.Net.Http.HttpMethod.Get, "dongles/{serialnumber}", new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {
                            "serialnumber",
                            serialNumber
                        }
                    }), token).ConfigureAwait(false);
#if !DEBUG
                try
        {
                    donglesCache.Add(serialNumber, d);
                    donglesCache[serialNumber] = d;
                }
                catch
                {

                }
#endif
                return d;
            }
    
            public bool TryGetDongle(UInt32 serialNumber, out Dongle dongle)
            {
                return donglesCache.TryGetValue(serialNumber, out dongle);
            }

            // The request's path, with each {name} of the template replaced by its escaped value, relative
            // to BaseAddress.
            private HttpRequestMessage PrepareRequest(HttpMethod method, string template, Dictionary<string, object> parameters = null)
            {
                string path = template;
                if (parameters != null)
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        path = path.Replace("{" + parameter.Key + "}", Uri.EscapeDataString(Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture)));
                return new HttpRequestMessage(method, new Uri(path, UriKind.Relative));
            }

            private Task<DealersList> GetDealersAsync(HttpRequestMessage request, CancellationToken token)
            {
                return DownloadXmlAsync<DealersList>(request.RequestUri.OriginalString, token);
            }

            private Task<ProductsList> GetProductsAsync(HttpRequestMessage request, CancellationToken token)
            {
                return DownloadXmlAsync<ProductsList>(request.RequestUri.OriginalString, token);
            }

            private Task<Dealer> GetDealerAsync(HttpRequestMessage request, CancellationToken token)
            {
                return DownloadXmlAsync<Dealer>(request.RequestUri.OriginalString, token);
            }

            private Task<Dongle> GetDongleAsync(HttpRequestMessage request, CancellationToken token)
            {
                return DownloadXmlAsync<Dongle>(request.RequestUri.OriginalString, token);
            }

            private Task<byte[]> GetAvatarImageAsync(HttpRequestMessage request, CancellationToken token)
            {
                return DownloadDataAsync(request.RequestUri.OriginalString, token);
            }
        }
