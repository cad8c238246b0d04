using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A group that content type properties are shown in.
/// </summary>
public interface IPropertyGroup
{
    /// <summary>
    /// The key of the property group.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// The display name of the property group.
    /// </summary>
    string? DisplayName { get; }
}

/// <summary>
/// A group that content type properties are shown in.
/// </summary>
public class PropertyGroup : IPropertyGroup
{
    /// <inheritdoc />
    [Required, StringLength(100)]
    public string Key { get; set; } = "";

    /// <inheritdoc />
    public string? DisplayName { get; set; }
}
