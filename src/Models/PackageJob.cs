using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// A package import that the service runs in the background.
/// </summary>
internal sealed class PackageJob
{
    public string Key { get; set; } = "";

    public PackageJobStatus Status { get; set; }

    public List<ImportPackageMessage> Messages { get; set; } = [];

    public List<ImportPackageMessage> Errors { get; set; } = [];

    public ImportPackageResult ToImportPackageResult() => new() { Messages = Messages, Errors = Errors };
}

[JsonConverter(typeof(JsonStringEnumConverter<PackageJobStatus>))]
internal enum PackageJobStatus
{
    Pending,
    Running,
    Completed,
    Faulted,
    Canceled,
}

/// <summary>
/// What a package import did, and the errors that stopped it.
/// </summary>
public sealed class ImportPackageResult
{
    /// <summary>
    /// A result for an import that was canceled.
    /// </summary>
    public static ImportPackageResult Canceled => new() { Errors = [new ImportPackageMessage("", "The package import was canceled.", null)] };

    /// <summary>
    /// What the import did, such as each item it imported.
    /// </summary>
    public IList<ImportPackageMessage> Messages { get; set; } = [];

    /// <summary>
    /// The errors of the import; empty when it succeeded.
    /// </summary>
    public IList<ImportPackageMessage> Errors { get; set; } = [];
}

/// <summary>
/// A message of a package import.
/// </summary>
/// <param name="Section">The section of the package, such as <c>contentTypes</c>.</param>
/// <param name="Message">The message.</param>
/// <param name="Identifier">The key of the item the message is about, if any.</param>
public sealed record ImportPackageMessage(string Section, string Message, string? Identifier);
