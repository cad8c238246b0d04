using System.Text.Json;
using System.Text.Json.Nodes;
using Dalnonix.Cms;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace CmsStub;

/// <summary>
/// Everything the stub holds, in memory. Callers lock the store while they read or change it.
/// </summary>
internal sealed class Store
{
    private static readonly string[] MediaBaseTypes = ["media", "image", "video"];
    private int _lastVersion;

    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public List<PropertyFormat> PropertyFormats { get; init; } = [];
    public Dictionary<string, ContentType> ContentTypes { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, PropertyGroup> PropertyGroups { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, StoredItem> Content { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, Workspace> Workspaces { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, List<WorkspaceItem>> WorkspaceItems { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, PackageJob> Jobs { get; } = new(StringComparer.OrdinalIgnoreCase);

    public string NextVersion() => (++_lastVersion).ToString();

    /// <summary>
    /// The content item with the given key, unless it is missing or deleted.
    /// </summary>
    public StoredItem? Find(string? key) => key is not null && Content.TryGetValue(key, out var item) && !item.Deleted ? item : null;

    public IEnumerable<StoredItem> Children(string key) =>
        Content.Values.Where(item => !item.Deleted && string.Equals(item.Metadata.Parent, key, StringComparison.OrdinalIgnoreCase));

    public bool IsMedia(StoredItem item) =>
        ContentTypes.TryGetValue(item.Metadata.ContentType, out var type) && MediaBaseTypes.Contains(type.BaseType, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The errors of a content type whose properties name groups or formats that do not exist.
    /// </summary>
    public ModelErrorDictionary CheckContentType(ContentType type, IEnumerable<string>? newGroups = null)
    {
        var errors = new ModelErrorDictionary();
        foreach (var (name, property) in type.Properties)
        {
            if (property.Group is not null && !PropertyGroups.ContainsKey(property.Group) && newGroups?.Contains(property.Group, StringComparer.OrdinalIgnoreCase) != true)
            {
                errors.Append($"Properties[{name}].Group", $"The property group '{property.Group}' does not exist.");
            }

            if (property.Format is not null && !PropertyFormats.Any(f => !f.Deleted && string.Equals(f.Key, property.Format, StringComparison.OrdinalIgnoreCase)))
            {
                errors.Append($"Properties[{name}].Format", $"The property format '{property.Format}' does not exist.");
            }
        }

        return errors;
    }

    /// <summary>
    /// The errors of a content version whose content type or properties do not exist.
    /// </summary>
    public ModelErrorDictionary CheckContent(ContentItem content)
    {
        var errors = new ModelErrorDictionary();
        if (!ContentTypes.TryGetValue(content.ContentType, out var type))
        {
            errors.Append(nameof(content.ContentType), $"The content type '{content.ContentType}' does not exist.");
            return errors;
        }

        foreach (var name in content.Properties.Keys.Where(name => !type.Properties.ContainsKey(name)))
        {
            errors.Append($"Properties[{name}]", $"The content type '{type.Key}' has no property '{name}'.");
        }

        return errors;
    }

    /// <summary>
    /// Applies a JSON merge patch (RFC 7386) to the target and returns the result.
    /// </summary>
    public static JsonNode? MergePatch(JsonNode? target, JsonNode? patch)
    {
        if (patch is not JsonObject patchObject)
        {
            return patch?.DeepClone();
        }

        var result = target as JsonObject ?? new JsonObject();
        foreach (var (name, value) in patchObject)
        {
            var current = result[name];
            result.Remove(name);
            if (value is not null)
            {
                result[name] = MergePatch(current, value);
            }
        }

        return result;
    }
}

/// <summary>
/// A content item: its metadata and its versions, oldest first.
/// </summary>
internal sealed class StoredItem
{
    public required ContentMetadata Metadata { get; init; }
    public List<ContentItem> Versions { get; } = [];
    public bool Deleted { get; set; }
}
