using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for workspace item related operations.
/// </summary>
public interface IWorkspaceItemRepository
{
    /// <summary>
    /// Gets the item of the workspace that points at the given content version, or <c>null</c> if not found.
    /// </summary>
    Task<IWorkspaceItem?> GetAsync(string workspace, ContentReference reference, GetWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the items of the workspace.
    /// </summary>
    Task<IPagedEnumerable<IWorkspaceItem>> ListAsync(string workspace, ListWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds an item to the workspace.
    /// </summary>
    Task<IWorkspaceItem> CreateAsync(string workspace, WorkspaceItem item, CreateWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an item of the workspace.
    /// </summary>
    Task<IWorkspaceItem> UpdateAsync(string workspace, WorkspaceItem item, UpdateWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes an item from the workspace and returns it, or <c>null</c> if not found.
    /// </summary>
    Task<IWorkspaceItem?> DeleteAsync(string workspace, ContentReference reference, DeleteWorkspaceItemOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for getting a workspace item.
/// </summary>
public class GetWorkspaceItemOptions
{
}

/// <summary>
/// Options for listing workspace items.
/// </summary>
public class ListWorkspaceItemOptions : ListOptions
{
}

/// <summary>
/// Options for creating a workspace item.
/// </summary>
public class CreateWorkspaceItemOptions
{
}

/// <summary>
/// Options for updating a workspace item.
/// </summary>
public class UpdateWorkspaceItemOptions
{
}

/// <summary>
/// Options for deleting a workspace item.
/// </summary>
public class DeleteWorkspaceItemOptions
{
}
