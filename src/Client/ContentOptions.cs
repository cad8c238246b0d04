namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Options for getting a content item.
/// </summary>
public class GetContentOptions
{
}

/// <summary>
/// Options for getting the metadata of a content item.
/// </summary>
public class GetContentMetadataOptions
{
}

/// <summary>
/// Options for listing content versions.
/// </summary>
public class ListContentOptions : ListOptions
{
    /// <summary>
    /// The locales to list versions of; all when empty.
    /// </summary>
    public ISet<string> Locales { get; set; } = new HashSet<string>();
}

/// <summary>
/// Options for creating a content item.
/// </summary>
public class CreateContentOptions
{
}

/// <summary>
/// Options for creating a content version.
/// </summary>
public class CreateVersionOptions
{
}

/// <summary>
/// Options for deleting a content item, version or locale.
/// </summary>
public class DeleteContentOptions
{
    /// <summary>
    /// Whether an item is deleted with the items below it; without it, an item that has children is not deleted.
    /// </summary>
    public bool Force { get; set; }
}

/// <summary>
/// Options for undeleting a content item.
/// </summary>
public class UndeleteContentOptions
{
}

/// <summary>
/// Options for updating the metadata of a content item.
/// </summary>
public class UpdateContentMetadataOptions
{
}

/// <summary>
/// Options for updating a content version.
/// </summary>
public class UpdateVersionOptions
{
}

/// <summary>
/// Options for updating the status of a content version.
/// </summary>
public class UpdateContentStatusOptions
{
    /// <summary>
    /// When a published version goes live; a later time schedules it.
    /// </summary>
    public DateTimeOffset? DelayPublishUntil { get; set; }
}

/// <summary>
/// Options for copying a content item; sent as the body of the request.
/// </summary>
public class CopyContentOptions
{
    /// <summary>
    /// The key of the new parent; the parent of the original when not set.
    /// </summary>
    public string? Parent { get; set; }

    /// <summary>
    /// The new display name of the copy; the name of the original when not set.
    /// </summary>
    public string? DisplayName { get; set; }
}

/// <summary>
/// Options for getting the path of a content item.
/// </summary>
public class GetPathOptions
{
}

/// <summary>
/// Options for listing the items or assets under a content item.
/// </summary>
public class ListItemsOptions : ListOptions
{
}
