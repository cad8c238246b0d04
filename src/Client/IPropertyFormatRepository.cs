using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for property format related operations.
/// </summary>
public interface IPropertyFormatRepository
{
    /// <summary>
    /// Gets the property format with the given key, or <c>null</c> if not found.
    /// </summary>
    Task<IPropertyFormat?> GetAsync(string key, GetPropertyFormatOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the property formats.
    /// </summary>
    Task<IPagedEnumerable<IPropertyFormat>> ListAsync(ListPropertyFormatOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for getting a property format.
/// </summary>
public class GetPropertyFormatOptions
{
    /// <summary>
    /// The default options.
    /// </summary>
    public static GetPropertyFormatOptions Default => new();

    /// <summary>
    /// Whether a deleted property format is returned too.
    /// </summary>
    public bool AllowDeleted { get; set; }
}

/// <summary>
/// Options for listing property formats.
/// </summary>
public class ListPropertyFormatOptions : ListOptions
{
}
