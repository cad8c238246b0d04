/*
 * Manages property groups on a remote CMS service. List, exists, get, create, delete and update
 * each become an HTTP request sent through an injected pipeline, and an injected serializer reads
 * the response. Calls that take a key reject an empty key, or one over 100 characters, and return
 * false or null without a request. Get and delete map a 404 to null. Create accepts only 201
 * Created, and update can be limited to existing groups with an If-Match header.
 */
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;
using Dalnonix.Cms.Problems;
using System.Net;
using System.Net.Http.Headers;

namespace Dalnonix.Cms.Preview1.Content;

internal class ClientPropertyGroupRepository : IPropertyGroupRepository
{
    /// <summary>
    /// ExistsAsync, GetAsync and DeleteAsync check this limit before sending any request.
    /// </summary>
    private const int KeyMaxLength = 100;
    private const string PropertyGroupsPath = "/_cms/preview1/propertygroups";

    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientPropertyGroupRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<IPagedEnumerable<IPropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        // The options are only null-checked here before being written into the query string.
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        var path = new RequestPath(PropertyGroupsPath).WithQueryString(options);
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path), cancellationToken);

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsPropertyGroupsAsync(response.Message, cancellationToken);
    }

    public async Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));

        // For example, a 101-character key or an empty string yields false with no HTTP call.
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return false;
        }

        RequestPath path = new RequestPath(PropertyGroupsPath, key);
        // A HEAD request fetches no body, so the result is just whether the status is a success.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, HttpMethod.Head), cancellationToken);

        return response.IsSuccessStatusCode();
    }

    public async Task<IPropertyGroup?> GetAsync(string key, GetPropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return null;
        }

        RequestPath path = new RequestPath(PropertyGroupsPath, key);
        // A 404 becomes null through the IsNotFound check; any other status goes through
        // EnsureSuccessStatusCode before the body is read.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, allowNotFound: true), cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsPropertyGroupAsync(response.Message, cancellationToken);
    }

    public async Task<IPropertyGroup> CreateAsync(PropertyGroup group, CreatePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(group, nameof(group));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        // The group is validated locally, so an invalid model fails before anything is posted.
        ModelValidator.Validate(group);

        RequestPath path = new RequestPath(PropertyGroupsPath);
        var request = new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = _contentSerializer.CreateJsonContent(group)
        };

        var response = await _httpPipeline.ProcessAsync(CreateRequest(request), cancellationToken);
        // Only 201 Created returns the group read from the body; every other status falls through
        // to the exception below.
        if (response.HasStatusCode(HttpStatusCode.Created))
        {
            return await _contentSerializer.ReadAsPropertyGroupAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating content type.");
    }

    public async Task<IPropertyGroup?> DeleteAsync(string key, DeletePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            // This is a necessary self-defence to avoid an argument that will fail validation 
            // when a key that is too long is sent to the server to get validated there.
            return null;
        }

        RequestPath path = new RequestPath(PropertyGroupsPath, key);
        // Deleting an unknown key returns null; on success the deleted group is read from the
        // response body.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(path, HttpMethod.Delete, allowNotFound: true), cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await _contentSerializer.ReadAsPropertyGroupAsync(response.Message, cancellationToken);
    }

    public async Task<IPropertyGroup> UpdateAsync(PropertyGroup group, UpdatePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(group, nameof(group));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        ModelValidator.Validate(group);

        // The target key comes from group.Key, and no query options are added here.
        RequestPath path = new RequestPath(PropertyGroupsPath, group.Key);
        var request = new HttpRequestMessage(HttpMethod.Put, path)
        {
            Content = _contentSerializer.CreateJsonContent(group)
        };

        // Under standard HTTP semantics, If-Match: * limits the PUT to a group that already
        // exists. With AllowCreate false, a missing group is therefore not created.
        if (!options.AllowCreate)
        {
            request.Headers.IfMatch.Add(EntityTagHeaderValue.Any);
        }

        var response = await _httpPipeline.ProcessAsync(CreateRequest(request), cancellationToken);
        response.EnsureSuccessStatusCode();

        // A null body after a success status becomes a CmsException, so the method never returns
        // null.
        return await _contentSerializer.ReadAsPropertyGroupAsync(response.Message, cancellationToken)
                ?? throw new CmsException("An unexpected response was returned from service when updating content type.");
    }

    /// <summary>
    /// Builds requests for path-only calls, using GET unless a method is given. Calls that check
    /// for 404 themselves set allowNotFound.
    /// </summary>
    private static HttpRequest CreateRequest(
        string path,
        HttpMethod? method = null,
        bool allowNotFound = false) => new HttpRequest(new HttpRequestMessage(method ?? HttpMethod.Get, path))
        {
            ClientName = "Content",
            AllowNotFound = allowNotFound,
        };

    /// <summary>
    /// Used by Create and Update, whose messages already carry their method, body and headers.
    /// </summary>
    private static HttpRequest CreateRequest(HttpRequestMessage message) => new HttpRequest(message)
    {
        ClientName = "Content"
    };
}
