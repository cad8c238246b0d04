namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A package manifest: content types and property groups to import or that were exported.
/// </summary>
public interface IManifest
{
    /// <summary>
    /// The content types.
    /// </summary>
    IList<ContentType> ContentTypes { get; }

    /// <summary>
    /// The property groups.
    /// </summary>
    IList<PropertyGroup> PropertyGroups { get; }
}

/// <summary>
/// A package manifest: content types and property groups to import or that were exported.
/// </summary>
public class Manifest : IManifest
{
    /// <inheritdoc />
    public IList<ContentType> ContentTypes { get; set; } = [];

    /// <inheritdoc />
    public IList<PropertyGroup> PropertyGroups { get; set; } = [];
}

/// <summary>
/// The format of a package.
/// </summary>
public enum PackageType
{
    /// <summary>A JSON manifest of content types and property groups.</summary>
    Manifest,
    /// <summary>An EpiserverData package.</summary>
    EpiserverData,
}
