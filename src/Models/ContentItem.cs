namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A version of a content item, in one locale.
/// </summary>
public interface IContentItem : IContentMetadata
{
    /// <summary>
    /// The version, assigned by the service.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// The locale of the version.
    /// </summary>
    string Locale { get; }

    /// <summary>
    /// The display name of the version.
    /// </summary>
    string? DisplayName { get; }

    /// <summary>
    /// The status of the version.
    /// </summary>
    VersionStatus Status { get; }

    /// <summary>
    /// The property values of the version, by property name.
    /// </summary>
    ContentPropertyDictionary Properties { get; }
}

/// <summary>
/// A version of a content item, in one locale.
/// </summary>
public class ContentItem : ContentMetadata, IContentItem
{
    /// <summary>
    /// Instantiates a new, empty <see cref="ContentItem"/>.
    /// </summary>
    public ContentItem()
    {
    }

    /// <summary>
    /// Instantiates a new <see cref="ContentItem"/> with the given metadata.
    /// </summary>
    /// <param name="metadata">The metadata of the content item.</param>
    public ContentItem(IContentMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        Key = metadata.Key;
        ContentType = metadata.ContentType;
        Parent = metadata.Parent;
    }

    /// <inheritdoc />
    public string Version { get; set; } = "";

    /// <inheritdoc />
    public string Locale { get; set; } = "";

    /// <inheritdoc />
    public string? DisplayName { get; set; }

    /// <inheritdoc />
    public VersionStatus Status { get; set; }

    /// <inheritdoc />
    public ContentPropertyDictionary Properties { get; set; } = new();
}

/// <summary>
/// The property values of a content item, by property name.
/// </summary>
public sealed class ContentPropertyDictionary : Dictionary<string, object?>
{
}

/// <summary>
/// The status of a content version.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<VersionStatus>))]
public enum VersionStatus
{
    /// <summary>No status is set.</summary>
    None,
    /// <summary>A version that is being edited.</summary>
    Draft,
    /// <summary>The published version.</summary>
    Published,
    /// <summary>A version that will be published later.</summary>
    Scheduled,
    /// <summary>A published version that a newer one replaced.</summary>
    Previous,
}
