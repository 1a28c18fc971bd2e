/*
 * Wraps another map tile source so that a tile is fetched over HTTP only when the tile loader's
 * shared distributed cache does not already hold it. LoadImageAsync delegates to
 * LoadCachedImageAsync and turns any exception into a logged warning and a null image. URIs come
 * unchanged from the wrapped source.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using MapControl;
using Microsoft.Extensions.Caching.Distributed;

internal sealed class CachingTileSource : TileSource
{
	private readonly TileSource source;

	public CachingTileSource(TileSource source)
	{
		this.source = source;
	}

	public override Uri GetUri(int x, int y, int zoomLevel)
	{
		return source.GetUri(x, y, zoomLevel);
	}

	public override async Task<ImageSource> LoadImageAsync(int x, int y, int zoomLevel)
	{
		try
		{
			return await LoadCachedImageAsync(x, y, zoomLevel).ConfigureAwait(continueOnCapturedContext: false);
		}
		catch (Exception ex)
		{
			// Returning null instead of rethrowing lets the map go on without this one tile.
			AppUtilities.Log.Warn(ex, $"Failed to download '{zoomLevel}/{x}/{y}' tile");
			return null;
		}
	}

	private async Task<ImageSource> LoadCachedImageAsync(int x, int y, int zoomLevel)
	{
		// The key holds only zoom, x and y, so every source wrapped this way shares the same
		// entries.
		string key = $"OpenStreetMap_{zoomLevel}_{x}_{y}";
		IDistributedCache cache = TileImageLoader.Cache;
		// With no cache set, buffer stays null and every call goes to the network.
		byte[] buffer = cache != null ? await cache.GetAsync(key).ConfigureAwait(continueOnCapturedContext: false) : null;
		if (buffer != null)
		{
			ImageSource cachedImage = await ImageLoader.LoadImageAsync(buffer).ConfigureAwait(continueOnCapturedContext: false);
			if (cachedImage != null)
			{
				return cachedImage;
			}
			// Cached bytes that no longer decode are removed, so the download below can replace
			// them.
			await cache.RemoveAsync(key).ConfigureAwait(continueOnCapturedContext: false);
		}
		using (HttpResponseMessage response = await ImageLoader.HttpClient.GetAsync(GetUri(x, y, zoomLevel)).ConfigureAwait(continueOnCapturedContext: false))
		{
			// A failed status returns null without touching the cache, so the tile is tried again
			// next time.
			if (!response.IsSuccessStatusCode)
			{
				return null;
			}
			buffer = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false);
			ImageSource image = await ImageLoader.LoadImageAsync(buffer).ConfigureAwait(continueOnCapturedContext: false);
			// Only bytes that decode into an image are stored, and they expire after 185 days.
			if (image != null && cache != null)
			{
				await cache.SetAsync(key, buffer, new DistributedCacheEntryOptions
				{
					AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(185.0)
				}).ConfigureAwait(continueOnCapturedContext: false);
			}
			return image;
		}
	}
}
