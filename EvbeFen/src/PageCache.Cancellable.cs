using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The downloads behind PageCache's calls: the dealer feed's XML documents, each kept in the
/// shared caches (the paths are those the other generation's DealerLocatorClient asks for).
/// </summary>
internal partial class PageCache
{
	public async Task<Dealer[]> GetAllPagesAsync(CancellationToken token)
	{
		Dealer[] dealers = (await DownloadAndDeserializeAsync<DealerList>("dealers", token)).Items;
		if (enabled)
		{
			pages.Clear();
			foreach (Dealer dealer in dealers)
				pages[dealer.Id] = dealer;
		}
		return dealers;
	}

	public async Task<Dealer[]> GetPagesAsync(int pageId, CancellationToken token)
	{
		return (await DownloadAndDeserializeAsync<DealerList>("dealers/" + pageId, token)).Items;
	}

	public async Task<Product2[]> GetAllEntriesAsync(CancellationToken token)
	{
		return (await DownloadAndDeserializeAsync<ProductList>("products", token)).Items;
	}

	public async Task<Dealer> GetPageAsync(int pageId, CancellationToken token)
	{
		Dealer dealer = await DownloadAndDeserializeAsync<Dealer>("dealers/" + pageId, token);
		if (enabled)
			pages[pageId] = dealer;
		return dealer;
	}

	public async Task<byte[]> GetPageBytesAsync(int pageId, CancellationToken token)
	{
		byte[] bytes = await DownloadBytesAsync("dealers/" + pageId + "/avatarImage", token);
		if (enabled)
			pageBytes[pageId] = bytes;
		return bytes;
	}

	public async Task<Dongle> GetItemAsync(uint itemId, CancellationToken token)
	{
		Dongle item = await DownloadAndDeserializeAsync<Dongle>("dongles/" + itemId, token);
		if (enabled)
			items[itemId] = item;
		return item;
	}
}
