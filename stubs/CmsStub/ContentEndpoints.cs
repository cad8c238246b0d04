using System.Text.Json;
using System.Text.Json.Nodes;
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Headers;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using static CmsStub.StubServer;

namespace CmsStub;

/// <summary>
/// Content items, their versions and structure, workspaces and workspace items.
/// </summary>
internal static class ContentEndpoints
{
    public static void Map(RouteGroupBuilder api, Store store)
    {
        MapContent(api, store);
        MapVersions(api, store);
        MapWorkspaces(api, store);
    }

    private static void MapContent(RouteGroupBuilder api, Store store)
    {
        api.MapPost("/content", (ContentItem content) =>
        {
            lock (store)
            {
                if (!ContentKey.IsValid(content.Key)) return Invalid("Key", "The content key must be a non-empty Guid of 32 hexadecimal characters.");
                if (store.Content.ContainsKey(content.Key)) return Conflict($"The content key '{content.Key}' is taken.");
                if (content.Parent is not null && store.Find(content.Parent) is null) return Invalid("Parent", $"The parent '{content.Parent}' does not exist.");
                if (store.CheckContent(content) is { Count: > 0 } errors) return Results.ValidationProblem(errors, "The content is not valid.");

                var item = new StoredItem { Metadata = new ContentMetadata { Key = content.Key, ContentType = content.ContentType, Parent = content.Parent } };
                content.Version = store.NextVersion();
                content.Status = VersionStatus.Draft;
                item.Versions.Add(content);
                store.Content[content.Key] = item;
                return Results.Created($"{ApiPath}/content/{content.Key}", content);
            }
        });
        api.MapMethods("/content/{key}", ["GET", "HEAD"], (string key) =>
        {
            lock (store) return store.Find(key) is { } item ? Results.Ok(item.Metadata) : NotFound("content item", key);
        });
        api.MapPatch("/content/{key}", (string key, JsonObject patch) =>
        {
            lock (store)
            {
                if (store.Find(key) is not { } item) return NotFound("content item", key);
                var patched = Store.MergePatch(JsonSerializer.SerializeToNode(item.Metadata, Store.JsonOptions), patch).Deserialize<ContentMetadata>(Store.JsonOptions)!;
                if (patched.Parent is not null && (store.Find(patched.Parent) is not { } parent || PathOf(store, parent).Contains(item)))
                {
                    return Invalid("Parent", $"The content item cannot be moved under '{patched.Parent}'.");
                }

                item.Metadata.Parent = patched.Parent;
                item.Versions.ForEach(version => version.Parent = patched.Parent);
                return Results.Ok(item.Metadata);
            }
        });
        api.MapDelete("/content/{key}", (string key, bool force = false) =>
        {
            lock (store)
            {
                if (store.Find(key) is not { } item) return NotFound("content item", key);
                if (!force && store.Children(key).Any()) return Conflict($"The content item '{key}' has children; force the delete to delete them too.");
                Delete(store, item);
                return Results.Ok(item.Metadata);
            }
        });
        api.MapPost("/content/{key}:undelete", (string key) =>
        {
            lock (store)
            {
                if (!store.Content.TryGetValue(key, out var item)) return NotFound("content item", key);
                item.Deleted = false;
                return Results.Ok(item.Metadata);
            }
        });
        api.MapPost("/content/{key}:copy", (string key, CopyContentOptions options) =>
        {
            lock (store)
            {
                if (store.Find(key) is not { } item) return NotFound("content item", key);
                if (options.Parent is not null && (store.Find(options.Parent) is not { } parent || PathOf(store, parent).Contains(item)))
                {
                    return Invalid("Parent", $"The content item cannot be copied under '{options.Parent}'.");
                }

                return Results.Ok(Copy(store, item, options.Parent ?? item.Metadata.Parent, options.DisplayName));
            }
        });
        api.MapGet("/content/{key}/path", (string key, HttpRequest request) =>
        {
            lock (store) return store.Find(key) is { } item ? Page(PathOf(store, item).Select(i => i.Metadata), request) : NotFound("content item", key);
        });
        api.MapGet("/content/{key}/items", (string key, HttpRequest request) => Children(store, key, request, media: false));
        api.MapGet("/content/{key}/assets", (string key, HttpRequest request) => Children(store, key, request, media: true));
    }

    private static void MapVersions(RouteGroupBuilder api, Store store)
    {
        api.MapGet("/content/versions", (HttpRequest request) =>
        {
            lock (store) return Page(Newest(store.Content.Values.Where(item => !item.Deleted).SelectMany(item => item.Versions), request), request);
        });
        api.MapGet("/content/{key}/versions", (string key, HttpRequest request) =>
        {
            lock (store) return store.Find(key) is { } item ? Page(Newest(item.Versions, request), request) : NotFound("content item", key);
        });
        api.MapPost("/content/{key}/versions", (string key, ContentItem content) =>
        {
            lock (store)
            {
                if (store.Find(key) is not { } item) return NotFound("content item", key);
                var version = new ContentItem(item.Metadata) { Version = store.NextVersion(), Locale = content.Locale, DisplayName = content.DisplayName, Status = VersionStatus.Draft, Properties = content.Properties };
                if (store.CheckContent(version) is { Count: > 0 } errors) return Results.ValidationProblem(errors, "The content is not valid.");
                item.Versions.Add(version);
                return Results.Created($"{ApiPath}/content/{key}/versions/{version.Version}", version);
            }
        });
        api.MapDelete("/content/{key}/versions", (string key, string locale) =>
        {
            lock (store)
            {
                var versions = store.Find(key)?.Versions;
                if (versions?.LastOrDefault(v => string.Equals(v.Locale, locale, StringComparison.OrdinalIgnoreCase)) is not { } last) return NotFound("locale", locale);
                versions.RemoveAll(v => string.Equals(v.Locale, locale, StringComparison.OrdinalIgnoreCase));
                return Results.Ok(last);
            }
        });
        api.MapMethods("/content/{key}/versions/{version}", ["GET", "HEAD"], (string key, string version) =>
        {
            lock (store) return FindVersion(store, key, version) is { } found ? Results.Ok(found) : NotFound("content version", $"{key}/{version}");
        });
        api.MapDelete("/content/{key}/versions/{version}", (string key, string version) =>
        {
            lock (store)
            {
                if (FindVersion(store, key, version) is not { } found) return NotFound("content version", $"{key}/{version}");
                store.Find(key)!.Versions.Remove(found);
                return Results.Ok(found);
            }
        });
        api.MapPatch("/content/{key}/versions/{version}", (string key, string version, JsonObject patch) =>
        {
            lock (store)
            {
                if (FindVersion(store, key, version) is not { } found) return NotFound("content version", $"{key}/{version}");
                var patched = Store.MergePatch(JsonSerializer.SerializeToNode(found, Store.JsonOptions), patch).Deserialize<ContentItem>(Store.JsonOptions)!;
                patched.ContentType = found.ContentType;
                if (store.CheckContent(patched) is { Count: > 0 } errors) return Results.ValidationProblem(errors, "The content is not valid.");

                found.DisplayName = patched.DisplayName;
                found.Properties = patched.Properties;
                if (patched.Status != VersionStatus.None && patched.Status != found.Status)
                {
                    var delayPublishUntil = patch["delayPublishUntil"]?.GetValue<DateTimeOffset>();
                    var status = patched.Status == VersionStatus.Published && delayPublishUntil > DateTimeOffset.UtcNow ? VersionStatus.Scheduled : patched.Status;
                    if (status == VersionStatus.Published)
                    {
                        // The version that was published in this locale until now is replaced.
                        store.Find(key)!.Versions.Where(v => v.Status == VersionStatus.Published && v.Locale == found.Locale).ToList().ForEach(v => v.Status = VersionStatus.Previous);
                    }

                    found.Status = status;
                }

                return Results.Ok(found);
            }
        });
    }

    private static void MapWorkspaces(RouteGroupBuilder api, Store store)
    {
        api.MapGet("/workspaces", (HttpRequest request) =>
        {
            lock (store) return Page(store.Workspaces.Values.OrderBy(w => w.Key).ToList(), request);
        });
        api.MapGet("/workspaces/{key}", (string key) =>
        {
            lock (store) return store.Workspaces.TryGetValue(key, out var workspace) ? Results.Ok(workspace) : NotFound("workspace", key);
        });
        api.MapPost("/workspaces", (Workspace workspace) =>
        {
            lock (store)
            {
                if (Validate(workspace) is { } problem) return problem;
                if (store.Workspaces.ContainsKey(workspace.Key)) return Conflict($"The workspace key '{workspace.Key}' is taken.");
                workspace.LastModified = DateTimeOffset.UtcNow;
                store.Workspaces[workspace.Key] = workspace;
                return Results.Created($"{ApiPath}/workspaces/{workspace.Key}", workspace);
            }
        });
        api.MapPut("/workspaces/{key}", (string key, Workspace workspace, HttpRequest request) =>
        {
            lock (store)
            {
                if (!string.Equals(key, workspace.Key, StringComparison.OrdinalIgnoreCase)) return Invalid("Key", "The key of the workspace does not match the path.");
                if (Validate(workspace) is { } problem) return problem;
                var ifMatch = request.Headers.IfMatch.ToString();
                var exists = store.Workspaces.TryGetValue(key, out var current);
                if (ifMatch.Length > 0 && !(exists && (ifMatch == "*" || ifMatch == EntityTagUtility.ToEntityTag(current!.LastModified))))
                {
                    return PreconditionFailed(exists ? $"The workspace '{key}' was changed since it was read." : $"The workspace '{key}' does not exist.");
                }

                workspace.LastModified = DateTimeOffset.UtcNow;
                store.Workspaces[key] = workspace;
                return exists ? Results.Ok(workspace) : Results.Created($"{ApiPath}/workspaces/{workspace.Key}", workspace);
            }
        });
        api.MapDelete("/workspaces/{key}", (string key) =>
        {
            lock (store)
            {
                if (!store.Workspaces.Remove(key, out var workspace)) return NotFound("workspace", key);
                store.WorkspaceItems.Remove(key);
                return Results.Ok(workspace);
            }
        });

        api.MapGet("/workspaces/{workspace}/items", (string workspace, HttpRequest request) =>
        {
            lock (store) return store.Workspaces.ContainsKey(workspace) ? Page(ItemsOf(store, workspace), request) : NotFound("workspace", workspace);
        });
        api.MapPost("/workspaces/{workspace}/items", (string workspace, WorkspaceItem item) =>
        {
            lock (store)
            {
                if (!store.Workspaces.ContainsKey(workspace)) return NotFound("workspace", workspace);
                if (Validate(item) is { } problem) return problem;
                if (FindVersion(store, item.Reference.Key, item.Reference.Version) is null) return Invalid("Reference", "The content version does not exist.");
                if (FindItem(store, workspace, item.Reference.Key, item.Reference.Version) is not null) return Conflict("The content version is in the workspace already.");
                ItemsOf(store, workspace).Add(item);
                return Results.Created($"{ApiPath}/workspaces/{workspace}/items/{item.Reference.Key}/versions/{item.Reference.Version}", item);
            }
        });
        const string itemPath = "/workspaces/{workspace}/items/{key}/versions/{version}";
        api.MapGet(itemPath, (string workspace, string key, string version) =>
        {
            lock (store) return FindItem(store, workspace, key, version) is { } item ? Results.Ok(item) : NotFound("workspace item", $"{key}/{version}");
        });
        api.MapPut(itemPath, (string workspace, string key, string version, WorkspaceItem item) =>
        {
            lock (store)
            {
                if (FindItem(store, workspace, key, version) is not { } found) return NotFound("workspace item", $"{key}/{version}");
                found.Comment = item.Comment;
                return Results.Ok(found);
            }
        });
        api.MapDelete(itemPath, (string workspace, string key, string version) =>
        {
            lock (store)
            {
                if (FindItem(store, workspace, key, version) is not { } found) return NotFound("workspace item", $"{key}/{version}");
                ItemsOf(store, workspace).Remove(found);
                return Results.Ok(found);
            }
        });
    }

    private static List<WorkspaceItem> ItemsOf(Store store, string workspace)
    {
        return store.WorkspaceItems.TryGetValue(workspace, out var items) ? items : store.WorkspaceItems[workspace] = [];
    }

    private static WorkspaceItem? FindItem(Store store, string workspace, string key, string version)
    {
        return store.WorkspaceItems.GetValueOrDefault(workspace)?.FirstOrDefault(item =>
            string.Equals(item.Reference.Key, key, StringComparison.OrdinalIgnoreCase) && item.Reference.Version == version);
    }

    private static ContentItem? FindVersion(Store store, string key, string version)
    {
        return store.Find(key)?.Versions.FirstOrDefault(v => v.Version == version);
    }

    /// <summary>
    /// The versions newest first, of the locales that the <c>locales</c> query names (all when it is not given).
    /// </summary>
    private static List<ContentItem> Newest(IEnumerable<ContentItem> versions, HttpRequest request)
    {
        var locales = request.Query["locales"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
        return versions.Where(v => locales.Length == 0 || locales.Contains(v.Locale, StringComparer.OrdinalIgnoreCase))
            .OrderByDescending(v => int.Parse(v.Version)).ToList();
    }

    /// <summary>
    /// The items from the root down to the given item.
    /// </summary>
    private static List<StoredItem> PathOf(Store store, StoredItem item)
    {
        var path = new List<StoredItem> { item };
        while (store.Find(path[0].Metadata.Parent) is { } parent)
        {
            path.Insert(0, parent);
        }

        return path;
    }

    private static IResult Children(Store store, string key, HttpRequest request, bool media)
    {
        lock (store)
        {
            return store.Find(key) is null
                ? NotFound("content item", key)
                : Page(store.Children(key).Where(child => store.IsMedia(child) == media).Select(child => child.Metadata).ToList(), request);
        }
    }

    private static void Delete(Store store, StoredItem item)
    {
        foreach (var child in store.Children(item.Metadata.Key).ToList())
        {
            Delete(store, child);
        }

        item.Deleted = true;
    }

    private static ContentMetadata Copy(Store store, StoredItem source, string? parent, string? displayName)
    {
        var children = store.Children(source.Metadata.Key).ToList();
        var copy = new StoredItem { Metadata = new ContentMetadata { Key = Guid.NewGuid().ToString("N"), ContentType = source.Metadata.ContentType, Parent = parent } };
        copy.Versions.AddRange(source.Versions.Select(v => new ContentItem(copy.Metadata)
        {
            Version = store.NextVersion(), Locale = v.Locale, DisplayName = displayName ?? v.DisplayName, Status = VersionStatus.Draft, Properties = v.Properties,
        }));
        store.Content[copy.Metadata.Key] = copy;
        foreach (var child in children)
        {
            Copy(store, child, copy.Metadata.Key, null);
        }

        return copy.Metadata;
    }
}
