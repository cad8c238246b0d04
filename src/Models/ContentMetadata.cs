namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// The metadata of a content item, shared by all its versions.
/// </summary>
public interface IContentMetadata
{
    /// <summary>
    /// The key of the content item: 32 hexadecimal characters.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// The key of the content type of the item.
    /// </summary>
    string ContentType { get; }

    /// <summary>
    /// The key of the parent content item, or <c>null</c> for a root item.
    /// </summary>
    string? Parent { get; }
}

/// <summary>
/// The metadata of a content item, shared by all its versions.
/// </summary>
public class ContentMetadata : IContentMetadata
{
    /// <inheritdoc />
    public string Key { get; set; } = "";

    /// <inheritdoc />
    public string ContentType { get; set; } = "";

    /// <inheritdoc />
    public string? Parent { get; set; }
}
