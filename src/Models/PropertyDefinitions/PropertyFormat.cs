using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

/// <summary>
/// A property format: a named way to store and edit a property of a data type.
/// </summary>
public interface IPropertyFormat
{
    /// <summary>
    /// The key of the property format.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// The data type that the format stores, such as <c>string</c>.
    /// </summary>
    string DataType { get; }

    /// <summary>
    /// Whether the property format is deleted.
    /// </summary>
    bool Deleted { get; }
}

/// <summary>
/// A property format: a named way to store and edit a property of a data type.
/// </summary>
public class PropertyFormat : IPropertyFormat
{
    /// <inheritdoc />
    [Required, StringLength(255)]
    public string Key { get; set; } = "";

    /// <inheritdoc />
    public string DataType { get; set; } = "";

    /// <inheritdoc />
    public bool Deleted { get; set; }
}
