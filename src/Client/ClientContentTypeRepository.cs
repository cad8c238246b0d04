/*
 * Sends content-type requests to a remote CMS service through an injected HTTP pipeline, and an
 * injected serializer turns the responses into content-type models. Calls that take a key check
 * its length first. An empty key, or one over 50 characters, gets false or null without any
 * request. Lookups and deletes turn a 404 into null. Create and update validate the model locally
 * before sending it as a JSON body. Each request is built by one of two CreateRequest helpers,
 * which tag it with the "Content" client name.
 */
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;
using Dalnonix.Cms.Problems;
using System.Net;
using System.Net.Http.Headers;

namespace Dalnonix.Cms.Preview1.Content;

internal class ClientContentTypeRepository : IContentTypeRepository
{
    /// <summary>
    /// ExistsAsync, GetAsync and DeleteAsync each return early on a key that is empty or longer
    /// than this.
    /// </summary>
    private const int KeyMaxLength = 50;
    private const string ContentTypesPath = "/_cms/preview1/contenttypes";

    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientContentTypeRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        // Only the pipeline is null-checked; the serializer is stored as given.
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<IPagedEnumerable<IContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        // The options are verified and then written into the query string of a GET on the
        // collection path.
        Guard.VerifyListOptions(options, nameof(options));
        
        var path = new RequestPath(ContentTypesPath).WithQueryString(options);
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path), cancellationToken);

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsContentTypesAsync(response.Message, cancellationToken);
    }

    public async Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));

        // For example, a 51-character key returns false here without any HTTP call, and so does an
        // empty string.
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return false;
        }

        RequestPath path = new RequestPath(ContentTypesPath, key);
        // A HEAD request carries no response body, so the answer is only whether the pipeline
        // reports a success status.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, HttpMethod.Head), cancellationToken);

        return response.IsSuccessStatusCode();
    }

    public async Task<IContentType?> GetAsync(string key, GetContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return null;
        }

        RequestPath path = new RequestPath(ContentTypesPath, key);
        // This passes allowNotFound: true and then checks IsNotFound itself. A missing content
        // type therefore yields null, while any other unsuccessful status still goes through
        // EnsureSuccessStatusCode.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, allowNotFound: true), cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }
        
        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsContentTypeAsync(response.Message, cancellationToken);
    }

    public async Task<IContentType> CreateAsync(ContentType contentType, CreateContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contentType, nameof(contentType));
        ArgumentNullException.ThrowIfNull(options, nameof(options));
        // Null entries in Properties are rejected before model validation, and the error is
        // reported under the contentType parameter.
        Guard.ThrowIfNullValues(contentType.Properties, nameof(contentType));

        ModelValidator.Validate(contentType);

        RequestPath path = new RequestPath(ContentTypesPath);
        var request = new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = _contentSerializer.CreateJsonContent(contentType)
        };

        var response = await _httpPipeline.ProcessAsync(CreateRequest(request), cancellationToken);
        // Only 201 Created counts as success; any other status, including other 2xx codes, ends in
        // the CmsException below.
        if (response.HasStatusCode(HttpStatusCode.Created))
        {
            return await _contentSerializer.ReadAsContentTypeAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating content type.");
    }

    public async Task<IContentType?> DeleteAsync(string key, DeleteContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return null;
        }

        RequestPath path = new RequestPath(ContentTypesPath, key);
        // Not-found handling works as in GetAsync: deleting a missing key returns null, and on
        // success the deleted content type is read from the response body.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, HttpMethod.Delete, allowNotFound: true), cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsContentTypeAsync(response.Message, cancellationToken);
    }

    public async Task<IContentType?> UpdateAsync(ContentType contentType, UpdateContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contentType, nameof(contentType));
        ArgumentNullException.ThrowIfNull(options, nameof(options));
        Guard.ThrowIfNullValues(contentType.Properties, nameof(contentType));

        ModelValidator.Validate(contentType);

        // The key comes from the model itself, and IgnoreDataLossWarnings is forwarded as a query
        // option with false as its default.
        var path = new RequestPath(ContentTypesPath, contentType.Key)
                            .WithQueryString(nameof(UpdateContentTypeOptions.IgnoreDataLossWarnings), options.IgnoreDataLossWarnings, false);
        
        var request = new HttpRequestMessage(HttpMethod.Put, path)
        {
            Content = _contentSerializer.CreateJsonContent(contentType)
        };

        // When AllowCreate is false, the PUT carries If-Match: *. Under standard HTTP semantics
        // this makes it conditional on the resource already existing, so it replaces a content
        // type but does not create one.
        if (!options.AllowCreate)
        {
            request.Headers.IfMatch.Add(EntityTagHeaderValue.Any);
        }

        var response = await _httpPipeline.ProcessAsync(CreateRequest(request), cancellationToken);
        response.EnsureSuccessStatusCode();

        // A null body after a success status becomes a CmsException, so callers get either a
        // non-null result or an exception.
        return await _contentSerializer.ReadAsContentTypeAsync(response.Message, cancellationToken)
                ?? throw new CmsException("An unexpected response was returned from service when updating content type.");
    }

    /// <summary>
    /// Used by path-only calls; the method defaults to GET, and Get and Delete set allowNotFound
    /// because they handle 404 themselves.
    /// </summary>
    private static HttpRequest CreateRequest(
        string path, 
        HttpMethod? method = null,
        bool allowNotFound = false) => new HttpRequest(new HttpRequestMessage(method ?? HttpMethod.Get, path))
        {
            ClientName = "Content",
            AllowNotFound = allowNotFound,
        };

    private static HttpRequest CreateRequest(HttpRequestMessage message) => new HttpRequest(message)
    {
        ClientName = "Content"
    };
}
