using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A workspace: a set of content versions that are worked on together.
/// </summary>
public interface IWorkspace
{
    /// <summary>
    /// The key of the workspace.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// The display name of the workspace.
    /// </summary>
    string? DisplayName { get; }

    /// <summary>
    /// When the workspace was last changed, set by the service.
    /// </summary>
    DateTimeOffset LastModified { get; }
}

/// <summary>
/// A workspace: a set of content versions that are worked on together.
/// </summary>
public class Workspace : IWorkspace
{
    /// <inheritdoc />
    [Required, StringLength(255)]
    public string Key { get; set; } = "";

    /// <inheritdoc />
    public string? DisplayName { get; set; }

    /// <inheritdoc />
    public DateTimeOffset LastModified { get; set; }

    /// <summary>
    /// Throws an <see cref="InvalidModelException"/> when the workspace is not valid.
    /// </summary>
    public void Validate() => ModelValidator.Validate(this);
}

/// <summary>
/// A content version in a workspace.
/// </summary>
public interface IWorkspaceItem
{
    /// <summary>
    /// The content version that the item points at.
    /// </summary>
    ContentReference Reference { get; }

    /// <summary>
    /// A comment on the item.
    /// </summary>
    string? Comment { get; }
}

/// <summary>
/// A content version in a workspace.
/// </summary>
public class WorkspaceItem : IWorkspaceItem
{
    /// <inheritdoc />
    [Required]
    public ContentReference Reference { get; set; } = new();

    /// <inheritdoc />
    public string? Comment { get; set; }

    /// <summary>
    /// Throws an <see cref="InvalidModelException"/> when the item is not valid.
    /// </summary>
    public void Validate() => ModelValidator.Validate(this);
}
