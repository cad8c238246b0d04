using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

/// <summary>
/// The definition of a content type property.
/// </summary>
public class PropertyDefinition
{
    /// <summary>
    /// The data type of the property, such as <c>string</c>, <c>integer</c> or <c>boolean</c>.
    /// </summary>
    [Required]
    public string Type { get; set; } = "";

    /// <summary>
    /// The key of the property format, if any.
    /// </summary>
    public string? Format { get; set; }

    /// <summary>
    /// The key of the property group that the property is shown in, if any.
    /// </summary>
    public string? Group { get; set; }
}
