using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for content-type related operations.
/// </summary>
public interface IContentTypeRepository
{
    /// <summary>
    /// Lists the content types.
    /// </summary>
    Task<IPagedEnumerable<IContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets whether a content type with the given key exists.
    /// </summary>
    Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the content type with the given key, or <c>null</c> if not found.
    /// </summary>
    Task<IContentType?> GetAsync(string key, GetContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a content type.
    /// </summary>
    Task<IContentType> CreateAsync(ContentType contentType, CreateContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the content type with the given key and returns it, or <c>null</c> if not found.
    /// </summary>
    Task<IContentType?> DeleteAsync(string key, DeleteContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a content type, or creates it when the options allow it.
    /// </summary>
    Task<IContentType?> UpdateAsync(ContentType contentType, UpdateContentTypeOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for listing content types.
/// </summary>
public class ListContentTypeOptions : ListOptions
{
}

/// <summary>
/// Options for getting a content type.
/// </summary>
public class GetContentTypeOptions
{
}

/// <summary>
/// Options for creating a content type.
/// </summary>
public class CreateContentTypeOptions
{
}

/// <summary>
/// Options for deleting a content type.
/// </summary>
public class DeleteContentTypeOptions
{
}

/// <summary>
/// Options for updating a content type.
/// </summary>
public class UpdateContentTypeOptions
{
    /// <summary>
    /// Whether the content type is created when it does not exist.
    /// </summary>
    public bool AllowCreate { get; set; }

    /// <summary>
    /// Whether the update goes through even when it removes properties that content uses.
    /// </summary>
    public bool IgnoreDataLossWarnings { get; set; }
}
