/*
 * Reads property formats from a remote CMS service through an injected HTTP pipeline and
 * serializer. It fetches one format by key or lists formats page by page. A key that is empty or
 * longer than 255 characters returns null without a request, and so does a 404 response.
 */
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using Dalnonix.Cms.Preview1.Pipeline;
using Dalnonix.Cms.Problems;

namespace Dalnonix.Cms.Preview1.Content;

internal class ClientPropertyFormatRepository : IPropertyFormatRepository
{
    private const int KeyMaxLength = 255;
    private const string PropertyFormatsPath = "/_cms/preview1/propertyformats";
    
    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientPropertyFormatRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<IPropertyFormat?> GetAsync(string key, GetPropertyFormatOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));
        
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return null;
        }

        // AllowDeleted is forwarded as a query option, with the value from
        // GetPropertyFormatOptions.Default as its default.
        var path = new RequestPath(PropertyFormatsPath, key)
            .WithQueryString(nameof(GetPropertyFormatOptions.AllowDeleted), options.AllowDeleted, GetPropertyFormatOptions.Default.AllowDeleted);

        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, allowNotFound: true), cancellationToken);
        if (response.IsNotFound())
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsPropertyFormatAsync(response.Message, cancellationToken);
    }

    public async Task<IPagedEnumerable<IPropertyFormat>> ListAsync(ListPropertyFormatOptions options, CancellationToken cancellationToken = default)
    {
        // The options are verified and then written into the query string of the collection
        // request.
        Guard.VerifyListOptions(options, nameof(options));

        var path = new RequestPath(PropertyFormatsPath).WithQueryString(options);
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path), cancellationToken);

        response.EnsureSuccessStatusCode();

        return await _contentSerializer.ReadAsPropertyFormatsAsync(response.Message, cancellationToken);
    }


    /// <summary>
    /// Builds the request directly from the path and tags it with the "Content" client name.
    /// GetAsync sets allowNotFound so that it can map a 404 to null itself.
    /// </summary>
    private static HttpRequest CreateRequest(
        string path,
        bool allowNotFound = false) => new HttpRequest(path)
        {
            ClientName = "Content",
            AllowNotFound = allowNotFound,
        };
}
