/*
 * Turns content models into HTTP request bodies and manifest streams, and turns response bodies
 * back into content models, using one shared set of web-default JSON options. Each typed ReadAs
 * method picks a concrete model class and passes it to ReadAsync for a single object or to
 * ReadListAsync for a list. ReadListAsync reads an envelope with an Items list and wraps that
 * list, so a missing list becomes an empty sequence. A JSON null body becomes a CmsException
 * instead of a null result.
 */
using System.Collections;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Models.Json;

/// <summary>
/// Each read method returns a model interface, and the implementation decides which class to
/// instantiate.
/// </summary>
internal interface IContentSerializer
{
    HttpContent CreateJsonContent(object model, MediaTypeHeaderValue? mediaType = null);

    Task SerializeAsync(Stream stream, IManifest manifest, ContentSerializerOptions? options = null, CancellationToken cancellationToken = default);

    Task<IContentType> ReadAsContentTypeAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IContentType>> ReadAsContentTypesAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPropertyFormat> ReadAsPropertyFormatAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IPropertyFormat>> ReadAsPropertyFormatsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPropertyGroup> ReadAsPropertyGroupAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IPropertyGroup>> ReadAsPropertyGroupsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IContentItem> ReadAsContentItemAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IContentItem>> ReadAsContentItemsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IContentMetadata> ReadAsContentMetadataAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IContentMetadata>> ReadAsContentMetadataListAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IWorkspace> ReadAsWorkspaceAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IWorkspace>> ReadAsWorkspacesAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IWorkspaceItem> ReadAsWorkspaceItemAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<IWorkspaceItem>> ReadAsWorkspaceItemsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
    Task<IManifest> ReadAsManifestAsync(HttpResponseMessage message, CancellationToken cancellationToken = default);
}

/// <summary>
/// Writes and reads the JSON of the content models with System.Text.Json and its web defaults;
/// a list is read from a body of the form <c>{ "items": [ ... ] }</c>.
/// </summary>
internal sealed class ContentSerializer : IContentSerializer
{
    /// <summary>
    /// The web defaults use camelCase names and case-insensitive matching on read, so a body key
    /// "items" binds to Page.Items. This single static instance is shared by every read and write.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public HttpContent CreateJsonContent(object model, MediaTypeHeaderValue? mediaType = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The runtime type is passed as the input type, so the model is written with its own
        // class's contract. A null mediaType leaves JsonContent's default JSON media type.
        return JsonContent.Create(model, model.GetType(), mediaType, JsonOptions);
    }

    public Task SerializeAsync(Stream stream, IManifest manifest, ContentSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        // The copy constructor clones the shared options, so setting WriteIndented never changes
        // the static instance that every other call uses. With null options, WriteIndented is
        // false.
        var jsonOptions = new JsonSerializerOptions(JsonOptions) { WriteIndented = options?.WriteIndented ?? false };
        // Passing manifest.GetType() rather than the declared IManifest type writes every property
        // of the concrete class, not just the interface's members.
        return JsonSerializer.SerializeAsync(stream, manifest, manifest.GetType(), jsonOptions, cancellationToken);
    }

    /// <summary>
    /// Each one-line reader awaits a generic helper with the concrete class and returns the result
    /// as its interface. The await is needed because a Task of ContentType is not a Task of
    /// IContentType.
    /// </summary>
    public async Task<IContentType> ReadAsContentTypeAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<ContentType>(message, cancellationToken);
    public async Task<IPagedEnumerable<IContentType>> ReadAsContentTypesAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<ContentType>(message, cancellationToken);
    public async Task<IPropertyFormat> ReadAsPropertyFormatAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<PropertyFormat>(message, cancellationToken);
    public async Task<IPagedEnumerable<IPropertyFormat>> ReadAsPropertyFormatsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<PropertyFormat>(message, cancellationToken);
    public async Task<IPropertyGroup> ReadAsPropertyGroupAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<PropertyGroup>(message, cancellationToken);
    public async Task<IPagedEnumerable<IPropertyGroup>> ReadAsPropertyGroupsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<PropertyGroup>(message, cancellationToken);
    public async Task<IContentItem> ReadAsContentItemAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<ContentItem>(message, cancellationToken);
    public async Task<IPagedEnumerable<IContentItem>> ReadAsContentItemsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<ContentItem>(message, cancellationToken);
    public async Task<IContentMetadata> ReadAsContentMetadataAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<ContentMetadata>(message, cancellationToken);
    public async Task<IPagedEnumerable<IContentMetadata>> ReadAsContentMetadataListAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<ContentMetadata>(message, cancellationToken);
    public async Task<IWorkspace> ReadAsWorkspaceAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<Workspace>(message, cancellationToken);
    public async Task<IPagedEnumerable<IWorkspace>> ReadAsWorkspacesAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<Workspace>(message, cancellationToken);
    public async Task<IWorkspaceItem> ReadAsWorkspaceItemAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<WorkspaceItem>(message, cancellationToken);
    public async Task<IPagedEnumerable<IWorkspaceItem>> ReadAsWorkspaceItemsAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadListAsync<WorkspaceItem>(message, cancellationToken);
    public async Task<IManifest> ReadAsManifestAsync(HttpResponseMessage message, CancellationToken cancellationToken = default) => await ReadAsync<Manifest>(message, cancellationToken);

    /// <summary>
    /// Shared by every single-object reader and by ReadListAsync through its Page envelope.
    /// </summary>
    private static async Task<T> ReadAsync<T>(HttpResponseMessage message, CancellationToken cancellationToken)
    {
        // ReadFromJsonAsync yields null when the body is the JSON literal null. The ?? turns that
        // into a CmsException naming the type, for example "The service returned no ContentType."
        return await message.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken)
               ?? throw new CmsException($"The service returned no {typeof(T).Name}.");
    }

    private static async Task<IPagedEnumerable<T>> ReadListAsync<T>(HttpResponseMessage message, CancellationToken cancellationToken)
    {
        // Reads a body of the form {"items":[...]}. For example,
        // {"items":[{"key":"a"},{"key":"b"}]} gives two items, while {} or {"items":null} leaves
        // Items null.
        var page = await ReadAsync<Page<T>>(message, cancellationToken);
        // A null Items list becomes an empty list, so callers can always enumerate the result.
        return new PagedEnumerable<T>(page.Items ?? []);
    }

    /// <summary>
    /// The positional record is bound through its constructor parameter Items. The read is
    /// case-insensitive, so "items" in the body matches.
    /// </summary>
    private sealed record Page<T>(List<T>? Items);

    /// <summary>
    /// Holds the deserialized list itself without copying it, and each enumeration walks that list.
    /// </summary>
    private sealed class PagedEnumerable<T>(List<T> items) : IPagedEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

/// <summary>
/// Defines how <see cref="ContentSerializer.SerializeAsync"/> writes JSON.
/// </summary>
internal sealed class ContentSerializerOptions
{
    /// <summary>
    /// Only SerializeAsync reads this flag, and it is treated as false when no options object is
    /// passed.
    /// </summary>
    public bool WriteIndented { get; set; }
}
