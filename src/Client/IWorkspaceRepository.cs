using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines handlers for workspace related operations.
/// </summary>
public interface IWorkspaceRepository
{
    /// <summary>
    /// Gets the workspace with the given key, or <c>null</c> if not found.
    /// </summary>
    Task<IWorkspace?> GetAsync(string key, GetWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the workspaces.
    /// </summary>
    Task<IPagedEnumerable<IWorkspace>> ListAsync(ListWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a workspace.
    /// </summary>
    Task<IWorkspace> CreateAsync(Workspace workspace, CreateWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a workspace; one whose <see cref="Workspace.LastModified"/> is set is updated only if nobody changed it since.
    /// </summary>
    Task<IWorkspace> UpdateAsync(Workspace workspace, UpdateWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the workspace with the given key and returns it, or <c>null</c> if not found.
    /// </summary>
    Task<IWorkspace?> DeleteAsync(string key, DeleteWorkspaceOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for getting a workspace.
/// </summary>
public class GetWorkspaceOptions
{
}

/// <summary>
/// Options for listing workspaces.
/// </summary>
public class ListWorkspaceOptions : ListOptions
{
}

/// <summary>
/// Options for creating a workspace.
/// </summary>
public class CreateWorkspaceOptions
{
}

/// <summary>
/// Options for updating a workspace.
/// </summary>
public class UpdateWorkspaceOptions
{
    /// <summary>
    /// Whether the workspace is created when it does not exist.
    /// </summary>
    public bool AllowCreate { get; set; }
}

/// <summary>
/// Options for deleting a workspace.
/// </summary>
public class DeleteWorkspaceOptions
{
}
