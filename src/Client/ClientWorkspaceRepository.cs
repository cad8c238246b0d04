/*
 * Sends workspace get, list, create, update and delete calls to the service through a shared HTTP
 * pipeline, and reads the responses into workspace models with the serializer. GetAsync and
 * DeleteAsync screen the key length locally and return null for a key that is out of range or not
 * found. CreateAsync accepts only 201 Created. UpdateAsync sets an If-Match header from the
 * workspace's LastModified value and accepts 200 or 201. Every request carries client name
 * "Content".
 */
using System.Net;
using System.Net.Http.Headers;
using Dalnonix.Cms;
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Headers;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;
using Dalnonix.Cms.Problems;

namespace Dalnonix.Cms.Preview1.Content;

internal class ClientWorkspaceRepository : IWorkspaceRepository
{
    /// <summary>
    /// Keys of length 0 or more than 255 are treated as unknown by GetAsync and DeleteAsync, which
    /// return null without contacting the service.
    /// </summary>
    private const int KeyMaxLength = 255;
    private const string WorkspacesPath = "/_cms/preview1/workspaces";

    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientWorkspaceRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<IWorkspace?> GetAsync(string key, GetWorkspaceOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        
        // For example, a 256-character key or an empty string returns null here, while a
        // 255-character key goes on to the request.
        if (key.Length is > KeyMaxLength or 0)
            return null;

        var path = new RequestPath(WorkspacesPath, key);
        // allowNotFound lets a missing workspace come back as null from the IsNotFound check
        // instead of failing.
        var request = CreateRequest(path, allowNotFound: true);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        if (response.IsNotFound())
            return null;
        
        response.EnsureSuccessStatusCode();

        return await _contentSerializer.ReadAsWorkspaceAsync(response.Message, cancellationToken);
    }

    public async Task<IPagedEnumerable<IWorkspace>> ListAsync(ListWorkspaceOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        // List options are checked before they become query-string values.
        options.VerifyListOptions();
        var path = new RequestPath(WorkspacesPath)
            .WithQueryString(options);

        var request = CreateRequest(path);
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        return await _contentSerializer.ReadAsWorkspacesAsync(response.Message, cancellationToken);
    }

    public async Task<IWorkspace> CreateAsync(Models.Workspace workspace, CreateWorkspaceOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(options);
        // The workspace is validated before it is serialized, so any exception from Validate comes
        // before a request is sent.
        workspace.Validate();

        var path = new RequestPath(WorkspacesPath);
        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = _contentSerializer.CreateJsonContent(workspace)
        });

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        // Only 201 Created counts as a successful creation; other success codes reach the
        // CmsException.
        if (response.HasStatusCode(HttpStatusCode.Created))
        {
            return await _contentSerializer.ReadAsWorkspaceAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating workspace.");
    }

    public async Task<IWorkspace> UpdateAsync(Models.Workspace workspace, UpdateWorkspaceOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(options);
        
        workspace.Validate();

        // workspace.Key is the single path segment after the root.
        var path = new RequestPath(WorkspacesPath, workspace.Key);

        var message = new HttpRequestMessage(HttpMethod.Put, path)
        {
            Content = _contentSerializer.CreateJsonContent(workspace)
        };

        // LastModified is turned into an entity tag for optimistic concurrency. When one exists,
        // the PUT carries it in If-Match, so the service can refuse the write if the workspace has
        // changed since then.
        var entityTag = EntityTagUtility.ToEntityTag(workspace.LastModified);
        if (entityTag is not null)
        {
            message.Headers.IfMatch.Add(new EntityTagHeaderValue(entityTag));
        }
        else if (!options.AllowCreate)
        {
            // With no tag and AllowCreate false, If-Match: * requires an existing workspace, so
            // the PUT can only update. With AllowCreate true, no header is added and the PUT may
            // create or replace.
            message.Headers.IfMatch.Add(EntityTagHeaderValue.Any);
        }

        var request = CreateRequest(message);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        // Both 201 and 200 are accepted because the PUT can either create the workspace or update
        // an existing one.
        if (response.HasStatusCode(HttpStatusCode.Created) || response.HasStatusCode(HttpStatusCode.OK))
        {
            return await _contentSerializer.ReadAsWorkspaceAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when updating workspace.");
    }

    public async Task<IWorkspace?> DeleteAsync(string key, DeleteWorkspaceOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        
        if (key.Length is > KeyMaxLength or 0)
            return null;

        var path = new RequestPath(WorkspacesPath, key);
        // The positional arguments are the Delete method and allowNotFound set to true, so
        // deleting a workspace that is already gone returns null.
        var request = CreateRequest(path, HttpMethod.Delete, true);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        if (response.IsNotFound())
            return null;
        
        response.EnsureSuccessStatusCode();

        // The deleted workspace is read from the response body and returned.
        return await _contentSerializer.ReadAsWorkspaceAsync(response.Message, cancellationToken);
    }

    /// <summary>
    /// Builds a request with no body, GET unless a method is given, and passes allowNotFound only
    /// for the calls that check IsNotFound.
    /// </summary>
    private static HttpRequest CreateRequest(string path, HttpMethod? method = null, bool allowNotFound = false)
    {
        return new HttpRequest(new HttpRequestMessage(method ?? HttpMethod.Get, path))
        {
            ClientName = "Content", AllowNotFound = allowNotFound
        };
    }
    
    /// <summary>
    /// Used for the POST and PUT messages that carry a body and headers, and leaves AllowNotFound
    /// unset.
    /// </summary>
    private static HttpRequest CreateRequest(HttpRequestMessage message)
    {
        return new HttpRequest(message) {ClientName = "Content"};
    }
}
