/*
 * Sends get, list, create, update and delete calls for workspace items to the service through a
 * shared HTTP pipeline, and turns the responses into item models with the serializer. Each public
 * method checks its arguments, builds a path under the workspaces root, wraps the message in an
 * HttpRequest tagged with client name "Content", sends it, and reads the body. GetAsync and
 * DeleteAsync return null for a not-found response. CreateAsync accepts only 201 Created and
 * UpdateAsync only 200 OK; any other result throws. The only state is the pipeline and serializer
 * held in readonly fields.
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

internal class ClientWorkspaceItemRepository : IWorkspaceItemRepository
{
    /// <summary>
    /// The path is built from these pieces in order: the workspaces root, the workspace, the items
    /// segment with the key, then the versions segment with the version.
    /// </summary>
    private const string ContentVersionSegment = "versions";
    private const string WorkspacesPath = "/_cms/preview1/workspaces";
    private const string ItemsSegment = "items";

    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientWorkspaceItemRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<IWorkspaceItem?> GetAsync(string workspace, ContentReference reference,
        GetWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);
        var path = new RequestPath(WorkspacesPath, workspace)
            .WithSegment(ItemsSegment, reference.Key)
            .WithSegment(ContentVersionSegment, reference.Version);

        // allowNotFound is set because a missing item is an expected outcome here, and the
        // IsNotFound check below turns it into null instead of an error.
        var request = CreateRequest(path, allowNotFound: true);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        if (response.IsNotFound())
            return null;

        // Any other failure status stops here, before the body is read.
        response.EnsureSuccessStatusCode();

        return await _contentSerializer.ReadAsWorkspaceItemAsync(response.Message, cancellationToken);
    }

    public async Task<IPagedEnumerable<IWorkspaceItem>> ListAsync(string workspace, ListWorkspaceItemOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(options);
        // Options are checked before their values go into the query string, so bad list settings
        // surface before a request is sent.
        options.VerifyListOptions();
        // No key is given after the items segment, so the path addresses the item collection of
        // the workspace, not one item.
        var path = new RequestPath(WorkspacesPath, workspace)
            .WithSegment(ItemsSegment, null)
            .WithQueryString(options);

        var request = CreateRequest(path);
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        return await _contentSerializer.ReadAsWorkspaceItemsAsync(response.Message, cancellationToken);
    }

    public async Task<IWorkspaceItem> CreateAsync(string workspace, Models.WorkspaceItem item,
        CreateWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(options);
        // The item is validated before serialization, so any exception from Validate is raised
        // before anything is sent.
        item.Validate();
        var path = new RequestPath(WorkspacesPath, workspace)
            .WithSegment(ItemsSegment, null);
        // The message-taking CreateRequest overload is used because this request needs a POST
        // method and a JSON body; it leaves AllowNotFound unset, so not-found is not treated as a
        // special case here.
        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = _contentSerializer.CreateJsonContent(item)
        });

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        // A success status other than 201 Created, such as 200 or 204, falls through to the
        // CmsException below; only Created is read back as the new item.
        if (response.HasStatusCode(HttpStatusCode.Created))
        {
            return await _contentSerializer.ReadAsWorkspaceItemAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating workspace item.");
    }

    public async Task<IWorkspaceItem> UpdateAsync(string workspace, Models.WorkspaceItem item,
        UpdateWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(options);
        
        // Update needs both the key and the version because they form the item's URL, and the item
        // itself is attached to any InvalidModelException.
        ThrowIfReferenceIsInvalid(item.Reference, item);
        
        // Unlike CreateAsync, UpdateAsync also puts its options into the query string.
        var path = new RequestPath(WorkspacesPath, workspace)
                .WithSegment(ItemsSegment, item.Reference.Key)
                .WithSegment(ContentVersionSegment, item.Reference.Version)
                .WithQueryString(options);

        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Put, path)
        {
            Content = _contentSerializer.CreateJsonContent(item),
        });

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        // Only 200 OK gives a result; any other success code ends in the exception below.
        if (response.HasStatusCode(HttpStatusCode.OK))
        {
            return await _contentSerializer.ReadAsWorkspaceItemAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating workspace item.");
    }

    public async Task<IWorkspaceItem?> DeleteAsync(string workspace, ContentReference reference,
        DeleteWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);
        
        // A key that ContentKey rejects returns null without a request, which is the same result
        // as a not-found response. A valid key with no version still throws below.
        if (!ContentKey.IsValid(reference.Key))
            return null;

        ThrowIfReferenceIsInvalid(reference);
        
        var path = new RequestPath(WorkspacesPath, workspace)
            .WithSegment(ItemsSegment, reference.Key)
            .WithSegment(ContentVersionSegment, reference.Version);

        // The positional arguments are the Delete method and allowNotFound set to true, so
        // deleting an item that is already gone returns null.
        var request = CreateRequest(path, HttpMethod.Delete, true);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        if (response.IsNotFound())
            return null;
        
        response.EnsureSuccessStatusCode();

        // The deleted item is read from the response body and returned to the caller.
        return await _contentSerializer.ReadAsWorkspaceItemAsync(response.Message, cancellationToken);
    }

    /// <summary>
    /// The checks run in order: first a null or empty key, then a missing version, so a reference
    /// lacking both reports the key. model defaults to null, as in DeleteAsync, which leaves the
    /// exception's Model unset.
    /// </summary>
    private static void ThrowIfReferenceIsInvalid(ContentReference reference, object? model = null)
    {
        if (string.IsNullOrEmpty(reference.Key))
        {
            throw new InvalidModelException("The content reference can't be empty.", nameof(Models.WorkspaceItem.Reference))
                { Model = model };
        }

        if (!reference.HasVersion())
        {
            throw new InvalidModelException("The content " + nameof(ContentReference.Version) + " has to be specified.", nameof(ContentReference.Version))
                { Model = model };
        }
    }

    /// <summary>
    /// Builds a request with no body, GET unless a method is given, tagged with client name
    /// "Content". Callers pass allowNotFound only where they then check IsNotFound.
    /// </summary>
    private static HttpRequest CreateRequest(string path, HttpMethod? method = null, bool allowNotFound = false)
    {
        return new HttpRequest(new HttpRequestMessage(method ?? HttpMethod.Get, path))
        {
            ClientName = "Content", AllowNotFound = allowNotFound
        };
    }
    
    /// <summary>
    /// Wraps a message that was built in advance, used where a body is attached, and gives it the
    /// same client name.
    /// </summary>
    private static HttpRequest CreateRequest(HttpRequestMessage message)
    {
        return new HttpRequest(message) {ClientName = "Content"};
    }
}
