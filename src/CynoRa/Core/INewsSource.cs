/*
 * Contract for fetching news and images, with cached synchronous fallbacks.
 */
namespace CynoRa.Core;
public interface INewsSource
{
    Task<NewsFeed> GetAsync(CancellationToken ct);
    NewsFeed ReadCached();
    Task<byte[]> GetImageAsync(UiImage image, CancellationToken ct);
    byte[] ReadCachedImage(UiImage image);
}
