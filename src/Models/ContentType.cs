using System.ComponentModel.DataAnnotations;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A content type: the properties that content items of that type have.
/// </summary>
public interface IContentType
{
    /// <summary>
    /// The key of the content type.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// The kind of content, such as <c>page</c>, <c>component</c>, <c>folder</c> or the media kinds <c>media</c>, <c>image</c> and <c>video</c>.
    /// </summary>
    string? BaseType { get; }

    /// <summary>
    /// The property definitions, by property name.
    /// </summary>
    IDictionary<string, PropertyDefinition> Properties { get; }
}

/// <summary>
/// A content type: the properties that content items of that type have.
/// </summary>
public class ContentType : IContentType
{
    /// <inheritdoc />
    [Required, StringLength(50)]
    public string Key { get; set; } = "";

    /// <inheritdoc />
    public string? BaseType { get; set; }

    /// <inheritdoc />
    public IDictionary<string, PropertyDefinition> Properties { get; set; } = new Dictionary<string, PropertyDefinition>();
}
