using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for content-item related operations.
/// </summary>
public interface IContentRepository
{
    /// <summary>
    /// Gets whether the content item, version or locale that the reference names exists.
    /// </summary>
    Task<bool> ExistsAsync(ContentReference reference, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the content version that the reference names, or the latest version of the item (in its locale), or <c>null</c> if not found.
    /// </summary>
    Task<IContentItem?> GetAsync(ContentReference reference, GetContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the metadata of the content item with the given key, or <c>null</c> if not found.
    /// </summary>
    Task<IContentMetadata?> GetMetadataAsync(string key, GetContentMetadataOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the versions of all content items, newest first.
    /// </summary>
    Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(ListContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the versions of the content item with the given key, newest first.
    /// </summary>
    Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(string key, ListContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a content item with its first version.
    /// </summary>
    Task<IContentItem> CreateAsync(ContentItem content, CreateContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new version of a content item.
    /// </summary>
    Task<IContentItem> CreateVersionAsync(ContentItem content, CreateVersionOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the content item, version or locale that the reference names and returns its final state, or <c>null</c> if not found.
    /// </summary>
    Task<IContentItem?> DeleteAsync(ContentReference reference, DeleteContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Undeletes the content item with the given key.
    /// </summary>
    Task<IContentMetadata?> UndeleteAsync(string key, UndeleteContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the metadata of a content item.
    /// </summary>
    Task<IContentMetadata> UpdateMetadataAsync(ContentMetadata metadata, UpdateContentMetadataOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a content version.
    /// </summary>
    Task<IContentItem> UpdateVersionAsync(ContentItem content, UpdateVersionOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the status of a content version, such as publishing it.
    /// </summary>
    Task<IContentItem> UpdateVersionStatusAsync(ContentReference reference, VersionStatus status, UpdateContentStatusOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copies a content item and the items below it.
    /// </summary>
    Task<IContentMetadata> CopyAsync(string key, CopyContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the path from the root to the content item with the given key.
    /// </summary>
    Task<IPagedEnumerable<IContentMetadata>> GetPathAsync(string key, GetPathOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the content items directly under the given item, other than media assets.
    /// </summary>
    Task<IPagedEnumerable<IContentMetadata>> ListItemsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the media assets directly under the given item.
    /// </summary>
    Task<IPagedEnumerable<IContentMetadata>> ListAssetsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default);
}
