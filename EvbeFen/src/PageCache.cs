using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal partial class PageCache : DownloaderBase
{
	/// <summary>
	/// The three dictionaries are static, so every PageCache instance shares the same cache;
	/// Dictionary is not thread-safe, so concurrent async fills and lookups need outside
	/// synchronization.
	/// </summary>
	static System.Collections.Generic.Dictionary<uint, Dongle> items;
	static System.Collections.Generic.Dictionary<int, Dealer> pages;
	static System.Collections.Generic.Dictionary<int, byte[]> pageBytes;
	protected override System.String BaseUrl => StringTable.GetString(16425) + DownloaderBase.DefaultAccept + StringTable.GetString(16485);
	bool enabled = true;
	public bool Enabled
	{
		get
		{
			return enabled;
		}

		set
		{
			enabled = value;
		}
	}
	/// <summary>
	/// Runs once per process before first use, so the caches start empty rather than null.
	/// </summary>
	static PageCache()
	{
		items = new System.Collections.Generic.Dictionary<uint, Dongle>();
		pages = new System.Collections.Generic.Dictionary<int, Dealer>();
		pageBytes = new System.Collections.Generic.Dictionary<int, byte[]>();
	}
	/// <summary>
	/// Passes CancellationToken.None, so this call cannot be cancelled; use the token overload when
	/// the caller may abandon the download.
	/// </summary>
	public async System.Threading.Tasks.Task<Dealer[]> GetAllPagesAsync()
	{
		return await GetAllPagesAsync(CancellationToken.None);
	}
	public async System.Threading.Tasks.Task<Dealer[]> GetPagesAsync(int pageId)
	{
		return await GetPagesAsync(pageId, CancellationToken.None);
	}
	public async System.Threading.Tasks.Task<Product2[]> GetAllEntriesAsync()
	{
		return await GetAllEntriesAsync(CancellationToken.None);
	}
	public async System.Threading.Tasks.Task<Dealer> GetPageAsync(int pageId)
	{
		return await GetPageAsync(pageId, CancellationToken.None);
	}
	/// <summary>
	/// Reads only what is already cached and never touches the network; returns false and a null
	/// page when the id has not been loaded.
	/// </summary>
	public bool TryGetPage(int pageId, out Dealer page)
	{
		return pages.TryGetValue(pageId, out page);
	}
	public async System.Threading.Tasks.Task<byte[]> GetPageBytesAsync(int pageId)
	{
		return await GetPageBytesAsync(pageId, CancellationToken.None);
	}
	public bool TryGetPageBytes(int pageId, out byte[] bytes)
	{
		return pageBytes.TryGetValue(pageId, out bytes);
	}
	public async System.Threading.Tasks.Task<Dongle> GetItemAsync(uint itemId)
	{
		return await GetItemAsync(itemId, CancellationToken.None);
	}
	public bool TryGetItem(uint itemId, out Dongle item)
	{
		return items.TryGetValue(itemId, out item);
	}
}
