using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;
using Dalnonix.Cms.Problems;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Implements IContentRepository over the HTTP pipeline. Every request is built under ContentPath
/// and tagged with the "Content" client name. Lookups turn an invalid key or a 404 into null or
/// false, and other failures surface through EnsureSuccessStatusCode.
/// </summary>
internal class ClientContentRepository : IContentRepository
{
    // Route prefix for the CMS content endpoints built on the shared request path helper.
    private const string ContentPath = "/_cms/preview1/content";
    /// <summary>
    /// Segment and query names appended after the key through WithSegment and WithQueryString.
    /// </summary>
    private const string ContentVersionSegment = "versions";
    private const string LocaleQueryKey = "locale";
    private const string ContentPathSegment = "path";
    private const string ContentItemsSegment = "items";
    private const string ContentAssetsSegment = "assets";
    // PATCH requests must explicitly use the merge-patch media type for compatibility with the API.
    private static readonly MediaTypeHeaderValue MergePatchMediaType = MediaTypeHeaderValue.Parse("application/merge-patch+json; charset=utf-8");
    // Standard request payloads ignore default property values to avoid untracked updates on unspecified properties.
    private static readonly JsonSerializerOptions StandardJsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
    };

    /// <summary>
    /// Both dependencies are injected and only used, never disposed, by this repository.
    /// </summary>
    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    /// <summary>
    /// Creates a new instance of the client based content repository.
    /// </summary>
    /// <param name="httpPipeline">An HTTP pipeline for requests.</param>
    /// <param name="contentSerializer">An object for serialization and deserialization of JSON content models.</param>
    public ClientContentRepository(IHttpPipeline httpPipeline, IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    /// <summary>
    ///  Gets whether a content item with the given key exists. If cancellationToken is provided and the request is cancelled and OperationCanceledException is thrown.
    /// </summary>
    /// <param name="reference">An object with information required to evaluate if a content with the given key exists</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>A task that represents the asynchronous operation. The value of the TResult parameter contains a boolean value if the content is found, otherwise false.</returns>
    /// <exception cref="OperationCanceledException">If cancellationToken is provided and the request is cancelled</exception>
    /// <exception cref="ArgumentNullException">When input argument <paramref name="reference"/> is null.</exception>
    public async Task<bool> ExistsAsync(ContentReference reference, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);

        // An empty reference or invalid key cannot resolve a content item.
        if (reference.IsEmpty() || !ContentKey.IsValid(reference.Key))
        {
            // An invalid key returns false without sending any request to the service.
            return false;
        }

        // Build the base content path for association with an query string provided by the options.
        var target = new RequestPath(ContentPath, reference.Key);

        // A reference with version can be used to call API directly
        if (reference.HasVersion())
        {
            // A version pins the exact resource. The locale goes along as a query and no list
            // lookup is needed.
            target.WithSegment(ContentVersionSegment, reference.Version)
                .WithQueryString(LocaleQueryKey, reference.Locale);
        }
        else if (reference.HasLocale())
        {
            // Existence for a locale is checked through the versions list filtered to that locale.
            // A single entry proves existence, so PageSize 1 keeps the response to one item at
            // most.
            target.WithSegment(ContentVersionSegment)
                .WithQueryString("Locales", reference.Locale)
                .WithQueryString("PageSize", 1);

            // Allowing 404 lets an unknown key or locale come back as a response, so it can be
            // mapped to false instead of reaching the caller as an error.
            var notFoundResponse = await _httpPipeline.ProcessAsync(CreateRequest(target).WithAllowNotFound(), cancellationToken);
            if (notFoundResponse.IsNotFound())
            {
                return false;
            }

            // Enumerate the content items in the message
            var contentItems = await _contentSerializer.ReadAsContentItemsAsync(notFoundResponse.Message, cancellationToken);

            // Return true if the list has any item, otherwise false
            return contentItems.Any();
        }

        // Key-only and versioned lookups use HEAD, so no body is read. The answer rests only on
        // whether the status code is a success.
        var response = await _httpPipeline.ProcessAsync(CreateRequest(target).WithMethod(HttpMethod.Head), cancellationToken);
        return response.IsSuccessStatusCode();
    }

    /// <summary>
    ///  Gets the latest versions of the given content item scoped by options, such as locale, or null if not found. If cancellationToken is provided and the request is cancelled and OperationCanceledException is thrown.
    /// </summary>
    /// <param name="reference">The reference parameter identifies which specific version of the content item to retrieve.</param>
    /// <param name="options">The options object allow scoping to result, such as version status.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>A task that represents the asynchronous operation. The value of the TResult parameter contains deserialized implementation of IContentItem that satisfies the filter criteria provided by given options or null if not found.</returns>
    /// <exception cref="OperationCanceledException">If cancellationToken is provided and the request is cancelled</exception>
    /// <exception cref="ArgumentNullException">When input arguments <paramref name="reference"/> or <paramref name="options"/> is null.</exception>
    public async Task<IContentItem?> GetAsync(ContentReference reference, GetContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        // An empty reference or invalid key cannot resolve a content item.
        if (reference.IsEmpty() || !ContentKey.IsValid(reference.Key))
        {
            // Returns null without a request, the same result as a 404 from the service.
            return null;
        }

        // This records whether the response will be a paged list of versions or a single version.
        // The two shapes need different readers below.
        var expectList = false;

        // Build the base content path for association with an query string provided by the options.
        var target = new RequestPath(ContentPath, reference.Key);

        // A reference with version can be used to call API directly
        if (reference.HasVersion())
        {
            // An exact version is fetched directly, so the response is a single item rather than a
            // list.
            target.WithSegment(ContentVersionSegment, reference.Version)
                .WithQueryString(LocaleQueryKey, reference.Locale);
        }
        else
        {
            // Without a version the versions list is queried with PageSize 1, and whatever the
            // service lists first is returned. The result is null when the list is empty, just as
            // for a 404.
            target.WithSegment(ContentVersionSegment)
                .WithQueryString("PageSize", 1);

            // Set appropriate query "locale" filter
            if (reference.HasLocale())
            {
                target.WithQueryString("Locales", reference.Locale);
            }

            // Indicates that the response is expected to be a list of content items
            expectList = true;
        }

        // Send the request to API and get the result
        var response = await _httpPipeline.ProcessAsync(CreateRequest(target).WithAllowNotFound().WithMediaType(MediaTypes.JsonWithSchemaMediaType), cancellationToken);
        // Not-found is handled before EnsureSuccessStatusCode, so a 404 yields null and only other
        // failures throw.
        if (response.IsNotFound())
        {
            return null;
        }

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // If the response is expected to be a list of items, select the first item if any exist
        if (expectList)
        {
            // A list response is read as content items, and only its first entry is used.
            var contentItems = await _contentSerializer.ReadAsContentItemsAsync(response.Message, cancellationToken);
            return contentItems.FirstOrDefault();
        }

        // Deserialized the response message
        return await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);
    }

    /// <summary>
    ///  Gets the metadata for the given content item or null if not found. If cancellationToken is provided and the request is cancelled and OperationCanceledException is thrown.
    /// </summary>
    /// <param name="key">The unique identifier of the content item to find metadata.</param>
    /// <param name="options">The options object allow scoping to result, such as version status.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>A task that represents the asynchronous operation. The value of the TResult parameter contains deserialized implementation of IContentMetadata that satisfies the filter criteria provided by given options or null if not found.</returns>
    /// <exception cref="OperationCanceledException">If cancellationToken is provided and the request is cancelled</exception>
    /// <exception cref="ArgumentNullException">When input argument <paramref name="key"/> or <paramref name="options"/> is null.</exception>
    public async Task<IContentMetadata?> GetMetadataAsync(string key, GetContentMetadataOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        
        if (!ContentKey.IsValid(key))
        {
            // An invalid key returns null before any request is made.
            return null;
        }

        // Build the base content path for association with an query string provided by the options.
        var target = new RequestPath(ContentPath, key);

        // Apply the content scope to query string filter
        target.WithQueryString(options);

        // Send the request to API and get the result
        var response = await _httpPipeline.ProcessAsync(CreateRequest(target).WithAllowNotFound(), cancellationToken);
        if (response.IsNotFound())
        {
            return null;
        }

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Deserialized the response message
        return await _contentSerializer.ReadAsContentMetadataAsync(response.Message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(ListContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        // The list options are verified before any path is built, so bad options fail without a
        // request.
        Guard.VerifyListOptions(options);

        // Build the base content path for association with a query string provided by the options.
        var target = new RequestPath(ContentPath).WithSegment(ContentVersionSegment);

        // Apply the list options to query string filters
        target.WithQueryString(options);

        // Send the request to API and get the result
        var response = await _httpPipeline.ProcessAsync(CreateRequest(target).WithMediaType(MediaTypes.JsonWithSchemaMediaType), cancellationToken);

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Return the asynchronously enumerated items that are iterated on demand while enumerating
        return await _contentSerializer.ReadAsContentItemsAsync(response.Message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(string key, ListContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // The list, path, copy and undelete methods report an invalid key by throwing
        // ResourceNotFoundException. The lookup methods return null or false for the same input.
        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
        }

        // The key is checked before the options here, so an invalid key with invalid options
        // throws ResourceNotFoundException first.
        Guard.VerifyListOptions(options);

        // Build the base content path for association with a query string provided by the options.
        var target = new RequestPath(ContentPath, key).WithSegment(ContentVersionSegment);

        // Apply the list options to query string filters
        target.WithQueryString(options);

        // Send the request to API and get the result
        var response = await _httpPipeline.ProcessAsync(CreateRequest(target).WithMediaType(MediaTypes.JsonWithSchemaMediaType), cancellationToken);

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Return the asynchronously enumerated items that are iterated on demand while enumerating
        return await _contentSerializer.ReadAsContentItemsAsync(response.Message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IContentItem> CreateAsync(ContentItem content, CreateContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        // Validate the content model
        ModelValidator.Validate(content);

        // The create path has no key segment, so the key travels only in the body and must be
        // non-blank before the POST is built.
        if (string.IsNullOrWhiteSpace(content.Key))
        {
            throw new InvalidModelException("The content key is required.", nameof(content.Key))
            {
                Model = content
            };
        }

        var target = new RequestPath(ContentPath)
            .WithQueryString(options);

        var message = new HttpRequestMessage(HttpMethod.Post, target)
        {
            Content = _contentSerializer.CreateJsonContent(content)
        };

        var response = await _httpPipeline.ProcessAsync(CreateRequest(message).WithMediaType(MediaTypes.JsonWithSchemaMediaType), cancellationToken);

        // Only 201 Created counts as success here. Any other status, including other 2xx codes,
        // ends in a CmsException.
        if (response.HasStatusCode(HttpStatusCode.Created))
        {
            return await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);
        }

        throw new CmsException("An unexpected response was returned from service when creating the content item.");
    }

    /// <inheritdoc />
    public async Task<IContentItem> CreateVersionAsync(ContentItem content, CreateVersionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        // Validate the content model
        ModelValidator.Validate(content);

        // The key becomes a path segment, so it is checked before the target is built.
        ThrowIfKeyIsEmpty(content.Key, model: content);

        var target = new RequestPath(ContentPath, content.Key)
            .WithSegment(ContentVersionSegment)
            .WithQueryString(options);

        var message = new HttpRequestMessage(HttpMethod.Post, target)
        {
            Content = _contentSerializer.CreateJsonContent(content)
        };

        var response = await _httpPipeline.ProcessAsync(CreateRequest(message).WithMediaType(MediaTypes.JsonWithSchemaMediaType), cancellationToken);

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Deserialized the response message
        var item = await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);

        // A success status with an empty body still fails, so callers never receive a null item.
        return item ?? throw new CmsException("An unexpected response was returned from service when updating content version.");
    }

    /// <summary>
    ///  Deletes the content item with the given reference from the CMS and returns its final state.
    ///  Using options parameter the caller can control if the method should try to force delete the item with all child items.
    /// </summary>
    /// <param name="reference">The reference parameter identifies which specific version of the content item to delete.</param>
    /// <param name="options">The options object allow scoping to result, such as version status.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>The final state of the deleted version, locale or content item, or null if not found.</returns>
    /// <exception cref="OperationCanceledException">If cancellationToken is provided and the request is cancelled</exception>
    /// <exception cref="ArgumentNullException">When input arguments <paramref name="reference"/> or <paramref name="options"/> is null.</exception>
    public async Task<IContentItem?> DeleteAsync(ContentReference reference, DeleteContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        if (!ContentKey.IsValid(reference.Key))
        {
            // Only the key is checked here, not IsEmpty. An invalid key returns null without a
            // request.
            return null;
        }

        // The locale query is added in every branch, so a delete by version still carries the
        // reference's locale. The segments chosen below are added after the query strings.
        var target = new RequestPath(ContentPath, reference.Key)
            .WithQueryString(LocaleQueryKey, reference.Locale)
            .WithQueryString(options);

        var expectItem = false;

        // A delete has three scopes. With a version it removes that one version. With only a
        // locale it targets the versions collection, scoped by the locale query. With neither it
        // removes the whole item, and expectItem switches the reader to metadata.
        if (reference.HasVersion())
        {
            // The version segment narrows the delete to one version of the item.
            target.WithSegment(ContentVersionSegment, reference.Version);
        }
        else if (reference.HasLocale())
        {
            target.WithSegment(ContentVersionSegment);
        }
        else
        {
            // Deleting the whole item returns metadata, which is wrapped in a ContentItem below.
            expectItem = true;
        }

        var request = CreateRequest(target)
            .WithMethod(HttpMethod.Delete)
            .WithAllowNotFound()
            .WithMediaType(MediaTypes.JsonWithSchemaMediaType);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Deleting the whole content item returns its metadata, otherwise a content version is returned
        return expectItem
            ? new ContentItem(await _contentSerializer.ReadAsContentMetadataAsync(response.Message, cancellationToken))
            : await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);
    }

    /// <summary>
    ///  Undeletes the content item with the given key and returns its final state.
    /// </summary>
    /// <param name="key">The unique identifier of the content item to undelete.</param>
    /// <param name="options">The options object allow the caller set undelete behavior.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>Undeleted one or more version and/or locale of the item.</returns>
    /// <exception cref="OperationCanceledException">If cancellationToken is provided and the request is cancelled</exception>
    /// <exception cref="ArgumentNullException">When input arguments <paramref name="key"/> or <paramref name="options"/> is null.</exception>
    public async Task<IContentMetadata?> UndeleteAsync(string key, UndeleteContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
        }

        // Undelete is an action segment after the key and is sent as a POST with no body.
        var target = new RequestPath(ContentPath, key, "undelete");

        var request = CreateRequest(target)
            .WithMethod(HttpMethod.Post);
                        
        // Send the request to API and get the result
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        // Deserialized the response message
        return await _contentSerializer.ReadAsContentMetadataAsync(response.Message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IContentMetadata> UpdateMetadataAsync(ContentMetadata metadata, UpdateContentMetadataOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        ArgumentNullException.ThrowIfNull(options);

        // Validate the content model
        ModelValidator.Validate(metadata);

        // The key becomes the path segment of the PATCH target, so a blank key is rejected before
        // the path is built.
        if (string.IsNullOrWhiteSpace(metadata.Key))
        {
            throw new InvalidModelException("The content key is required.", nameof(metadata.Key))
            {
                Model = metadata
            };
        }

        var target = new RequestPath(ContentPath, metadata.Key);

        // A merge patch sends only the serialized metadata. The explicit media type marks the body
        // as a partial update.
        var message = new HttpRequestMessage(HttpMethod.Patch, target)
        {
            Content = _contentSerializer.CreateJsonContent(metadata, MergePatchMediaType)
        };

        var response = await _httpPipeline.ProcessAsync(CreateRequest(message), cancellationToken);

        // Failures should throw an exception
        response.EnsureSuccessStatusCode();

        // Deserialized the response message
        var item = await _contentSerializer.ReadAsContentMetadataAsync(response.Message, cancellationToken);

        // As in the version methods, an empty successful response becomes a CmsException rather
        // than a null result.
        return item ?? throw new CmsException("An unexpected response was returned from service when updating content item.");
    }

    /// <summary>
    ///  Updates a content version of the content item with a new state.
    /// </summary>
    /// <param name="content">An item to update.</param>
    /// <param name="options">The options object allow scoping to result, such as version status.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>Updated content item.</returns>
    public async Task<IContentItem> UpdateVersionAsync(ContentItem content, UpdateVersionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        ModelValidator.Validate(content);
        ThrowIfKeyIsEmpty(content.Key, model: content);
        // The version is part of the target path, so an update without one is rejected before any
        // request.
        ThrowIfVersionIsEmpty(content.Version, model: content);

        var target = new RequestPath(ContentPath, content.Key)
            .WithSegment(ContentVersionSegment, content.Version)
            .WithQueryString(options);

        // The version is patched with merge-patch semantics on the path of the given key and
        // version.
        var message = new HttpRequestMessage(HttpMethod.Patch, target)
        {
            Content = _contentSerializer.CreateJsonContent(content, MergePatchMediaType)
        };

        var request = CreateRequest(message).WithMediaType(MediaTypes.JsonWithSchemaMediaType);
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        response.EnsureSuccessStatusCode();

        var item = await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);

        return item ?? throw new CmsException("An unexpected response was returned from service when updating content version.");
    }

    /// <summary>
    ///  Updates a content version state to one of the known VersionStatus values.
    /// </summary>
    /// <param name="reference">The reference parameter identifies which specific version of the content item to update.</param>
    /// <param name="status">The new version state applied to version.</param>
    /// <param name="options">The options object allow publishing an item at a future instance</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>Updated content item.</returns>
    public async Task<IContentItem> UpdateVersionStatusAsync(ContentReference reference, VersionStatus status, UpdateContentStatusOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        // Passing nameof(reference) makes the exception name the reference argument rather than
        // the default "Key".
        ThrowIfKeyIsEmpty(reference.Key, nameof(reference));
        ThrowIfVersionIsEmpty(reference.Version, nameof(reference));

        // Validate the input param
        if (status == default(VersionStatus))
        {
            // The zero value of VersionStatus counts as "no status given", so a member with value
            // zero can never be set through this method.
            throw new InvalidModelException("The status value is required.", nameof(status)) { Model = status };
        }

        var target = new RequestPath(ContentPath, reference.Key)
            .WithSegment(ContentVersionSegment, reference.Version)
            .WithQueryString("Locale", reference.Locale);

        // The status is sent as the enum member name, under the Web defaults' camelCase property
        // names. WhenWritingDefault leaves DelayPublishUntil out when it holds its default value,
        // so the body then has only a "status" property and the merge patch leaves the publish
        // delay as the service has it.
        var model = new { Status = status.ToString(), options.DelayPublishUntil };

        var httpMessage = new HttpRequestMessage(HttpMethod.Patch, target)
        {
            Content = JsonContent.Create(model, MergePatchMediaType, StandardJsonOptions)
        };

        var request = CreateRequest(httpMessage).WithMediaType(MediaTypes.JsonWithSchemaMediaType);
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        response.EnsureSuccessStatusCode();

        var item = await _contentSerializer.ReadAsContentItemAsync(response.Message, cancellationToken);

        return item ?? throw new CmsException("An unexpected response was returned from service when updating content version.");
    }

    /// <summary>
    /// Copy a content item or sub tree from its original place in the content structure to another related location.
    /// </summary>
    /// <param name="key">The unique identifier of the content item.</param>
    /// <param name="options">The options object allow the caller to set the new parent and the new name of content copy.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>Copied content item.</returns>
    public async Task<IContentMetadata> CopyAsync(string key, CopyContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find a content item with key '{key}'.");
        }

        // Copy is an action segment after the key, and the options object itself is the POST body.
        // StandardJsonOptions drops default-valued option properties from that body.
        var target = new RequestPath(ContentPath, key, "copy");

        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Post, target)
        {
            Content = JsonContent.Create(options, options: StandardJsonOptions)
        });

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        response.EnsureSuccessStatusCode();

        // Deserialized the response message
        var item = await _contentSerializer.ReadAsContentMetadataAsync(response.Message, cancellationToken);

        // An empty successful copy response throws instead of returning null.
        return item ?? throw new CmsException("An unexpected response was returned from service when copying content item.");
    }

    /// <summary>
    ///  Retrieves a list of content item related to given key scoped by options,
    ///  specifying a set of filters to apply from ancestors to direct parent.
    /// </summary>
    /// <param name="key">The unique identifier of the content item.</param>
    /// <param name="options">The options object allow scoping to result, such as version status, etc.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>Path as a list from the root to the given content item.</returns>
    public async Task<IPagedEnumerable<IContentMetadata>> GetPathAsync(string key, GetPathOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
        }

        // The path segment asks for the chain of ancestors of the item, read below as a metadata
        // list.
        var target = new RequestPath(ContentPath, key).WithSegment(ContentPathSegment);

        // Apply the list options to query string filters
        target.WithQueryString(options);

        var response = await _httpPipeline.ProcessAsync(CreateRequest(target), cancellationToken);

        response.EnsureSuccessStatusCode();

        // Deserialized the response message into an enumerated list of items
        return await _contentSerializer.ReadAsContentMetadataListAsync(response.Message, cancellationToken);
    }

    /// <summary>
    ///  Retrieves a list of content items directly under the given parent id
    /// </summary>
    /// <param name="key">The identifier of the content item to query for children.</param>
    /// <param name="options">The options object allow scoping to result, such as version status, etc.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>A list of items which are direct children of the given item</returns>
    public async Task<IPagedEnumerable<IContentMetadata>> ListItemsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // The options are checked before the key here, so invalid options throw before an invalid
        // key is noticed. This order is the reverse of ListVersionsAsync.
        Guard.VerifyListOptions(options);

        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
        }

        // The items segment lists direct children of the key as metadata.
        var target = new RequestPath(ContentPath, key).WithSegment(ContentItemsSegment);

        // Apply the list options to query string filters
        target.WithQueryString(options);

        var response = await _httpPipeline.ProcessAsync(CreateRequest(target), cancellationToken);

        response.EnsureSuccessStatusCode();

        // Deserialized the response message into an enumerated list of items
        return await _contentSerializer.ReadAsContentMetadataListAsync(response.Message, cancellationToken);
    }

    /// <summary>
    ///  Retrieves a list of media assets directly under the given parent id
    /// </summary>
    /// <param name="key">The identifier of the content item to query for assets.</param>
    /// <param name="options">The options object allow scoping to result, such as version status, etc.</param>
    /// <param name="cancellationToken">A cancellation token to communicate a cancellation request (optional).</param>
    /// <returns>A list of media assets which are direct children of the given item</returns>
    public async Task<IPagedEnumerable<IContentMetadata>> ListAssetsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // Same order as ListItemsAsync: options first, then the key.
        Guard.VerifyListOptions(options);

        if (!ContentKey.IsValid(key))
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
        }

        // The assets segment lists media assets under the key as metadata.
        var target = new RequestPath(ContentPath, key).WithSegment(ContentAssetsSegment);

        // Apply the list options to query string filters
        target.WithQueryString(options);

        var response = await _httpPipeline.ProcessAsync(CreateRequest(target), cancellationToken);

        response.EnsureSuccessStatusCode();

        // Deserialized the response message into an enumerated list of items
        return await _contentSerializer.ReadAsContentMetadataListAsync(response.Message, cancellationToken);
    }

    /// <summary>
    /// Create a request by a given path
    /// </summary>
    /// <param name="path">A relative path to request endpoint</param>
    /// <returns>A new HttpRequest containing method and route info</returns>
    private static HttpRequest CreateRequest(string path)
    {
        // Always a GET. Callers switch the method with WithMethod, as ExistsAsync and DeleteAsync
        // do.
        return new HttpRequest(new HttpRequestMessage(HttpMethod.Get, path))
        {
            ClientName = "Content"
        };
    }

    /// <summary>
    /// Create a request with a given message
    /// </summary>
    /// <param name="message">The request message containing method and route info</param>
    /// <param name="allowNotFound">A value indicating whether a 404 response is allowed</param>
    /// <returns>A new HttpRequest containing method and route info</returns>
    private static HttpRequest CreateRequest(HttpRequestMessage message, bool allowNotFound = false)
    {
        // 404 is disallowed by default. Lookups opt in through WithAllowNotFound so they can map
        // not-found to null.
        return new(message)
        {
            ClientName = "Content",
            AllowNotFound = allowNotFound,
        };
    }

    /// <summary>
    /// The default parameter name matches the model property. Callers that validate a
    /// ContentReference pass their own name.
    /// </summary>
    private static void ThrowIfKeyIsEmpty(string key, string paramName = "Key", object? model = null)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new InvalidModelException("The content key is required.", paramName)
            {
                Model = model
            };
        }
    }

    /// <summary>
    /// Uses IsNullOrEmpty, so a whitespace-only version passes this check, unlike the key check
    /// above.
    /// </summary>
    private static void ThrowIfVersionIsEmpty(string version, string paramName = "Version", object? model = null)
    {
        if (string.IsNullOrEmpty(version))
        {
            throw new InvalidModelException("The version identifier is required when updating a content version.", paramName)
            {
                Model = model
            };
        }
    }
}
