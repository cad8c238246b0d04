using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Defines operations related to packages.
/// </summary>
public interface IPackageHandler
{
    /// <summary>
    /// Imports a manifest and waits until the service has imported it.
    /// </summary>
    Task<ImportPackageResult> ImportManifestAsync(Manifest manifest, ImportPackageOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Imports a package of the given type from a stream and waits until the service has imported it.
    /// </summary>
    Task<ImportPackageResult> ImportAsync(Stream stream, PackageType packageType, ImportPackageOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Exports the manifest of the content types and property groups.
    /// </summary>
    Task<IManifest> ExportManifestAsync(ExportPackageOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Exports a package of the given type to a stream.
    /// </summary>
    Task ExportAsync(Stream stream, PackageType packageType, ExportPackageOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// Options for importing a package.
/// </summary>
public class ImportPackageOptions
{
}

/// <summary>
/// Options for exporting a package.
/// </summary>
public class ExportPackageOptions
{
    /// <summary>
    /// The default options.
    /// </summary>
    public static ExportPackageOptions Default => new();

    /// <summary>
    /// Whether read-only items are exported too.
    /// </summary>
    public bool IncludeReadOnly { get; set; }

    /// <summary>
    /// Whether the exported JSON is indented.
    /// </summary>
    public bool FormatOutput { get; set; }
}
