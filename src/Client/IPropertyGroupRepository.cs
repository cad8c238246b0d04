using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for property group related operations.
/// </summary>
public interface IPropertyGroupRepository
{
    /// <summary>
    /// Lists the property groups.
    /// </summary>
    Task<IPagedEnumerable<IPropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets whether a property group with the given key exists.
    /// </summary>
    Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the property group with the given key, or <c>null</c> if not found.
    /// </summary>
    Task<IPropertyGroup?> GetAsync(string key, GetPropertyGroupOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a property group.
    /// </summary>
    Task<IPropertyGroup> CreateAsync(PropertyGroup group, CreatePropertyGroupOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the property group with the given key and returns it, or <c>null</c> if not found.
    /// </summary>
    Task<IPropertyGroup?> DeleteAsync(string key, DeletePropertyGroupOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a property group, or creates it when the options allow it.
    /// </summary>
    Task<IPropertyGroup> UpdateAsync(PropertyGroup group, UpdatePropertyGroupOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for listing property groups.
/// </summary>
public class ListPropertyGroupOptions : ListOptions
{
}

/// <summary>
/// Options for getting a property group.
/// </summary>
public class GetPropertyGroupOptions
{
}

/// <summary>
/// Options for creating a property group.
/// </summary>
public class CreatePropertyGroupOptions
{
}

/// <summary>
/// Options for deleting a property group.
/// </summary>
public class DeletePropertyGroupOptions
{
}

/// <summary>
/// Options for updating a property group.
/// </summary>
public class UpdatePropertyGroupOptions
{
    /// <summary>
    /// Whether the property group is created when it does not exist.
    /// </summary>
    public bool AllowCreate { get; set; }
}
