/*
 * Integration tests that drive a ContentClient against the fixture's server. They cover content
 * items and their versions, parent and child structure, copying and moving, error responses,
 * content type changes that would lose data, workspaces and workspace items. Each test makes its
 * own content type through CreateTypeAsync and its own items through CreateItemAsync, all with
 * fresh GUID keys, so tests sharing the server meet each other's data only in unfiltered lists.
 * Versions are created in a set order that several assertions depend on, such as the newest-first
 * version listing.
 */
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Client.Tests;

/// <summary>
/// Content items, versions, structure, workspaces and workspace items, against the CMS stand-in.
/// </summary>
[Collection(StubCollection.Name)]
public sealed class ContentTests(StubFixture stub) : IDisposable
{
    private readonly ContentClient _client = new(stub.ConnectionString);

    public void Dispose() => _client.Dispose();

    /// <summary>
    /// Gives all 32 hex digits of a GUID; CreateTypeAsync keeps only the first 12, placed after the
    /// base type name.
    /// </summary>
    private static string NewKey() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// Creates a type with one string property, title, keyed like "page" followed by 12 hex digits;
    /// the base type decides whether its items are listed as items or as assets, as
    /// ContentStructure shows.
    /// </summary>
    private async Task<string> CreateTypeAsync(string baseType = "page")
    {
        var contentType = new ContentType { Key = baseType + NewKey()[..12], BaseType = baseType, Properties = { ["title"] = new PropertyDefinition { Type = "string" } } };
        return (await _client.ContentTypes.CreateAsync(contentType, new CreateContentTypeOptions())).Key;
    }

    /// <summary>
    /// Every item is created in locale en with title set, which matches the one property that
    /// CreateTypeAsync defines.
    /// </summary>
    private Task<IContentItem> CreateItemAsync(string contentType, string? parent = null, string title = "Hello") =>
        _client.Content.CreateAsync(new ContentItem { Key = NewKey(), ContentType = contentType, Parent = parent, Locale = "en", DisplayName = title, Properties = { ["title"] = title } }, new CreateContentOptions());

    [Fact]
    public async Task ContentItemLifecycle()
    {
        var created = await CreateItemAsync(await CreateTypeAsync());
        var reference = new ContentReference { Key = created.Key };

        // A newly created item starts as a draft version.
        Assert.Equal(VersionStatus.Draft, created.Status);
        Assert.True(await _client.Content.ExistsAsync(reference));
        // Existence can be asked per locale; the item has only an en version, so sv gives false.
        Assert.True(await _client.Content.ExistsAsync(new ContentReference { Key = created.Key, Locale = "en" }));
        Assert.False(await _client.Content.ExistsAsync(new ContentReference { Key = created.Key, Locale = "sv" }));
        Assert.Equal("Hello", (await _client.Content.GetAsync(new ContentReference { Key = created.Key, Locale = "en" }, new GetContentOptions()))?.Properties["title"]?.ToString());
        // A get by version returns that exact version.
        Assert.Equal(created.Version, (await _client.Content.GetAsync(new ContentReference { Key = created.Key, Version = created.Version }, new GetContentOptions()))?.Version);
        Assert.Equal(created.ContentType, (await _client.Content.GetMetadataAsync(created.Key, new GetContentMetadataOptions()))?.ContentType);

        // Deleting by key alone removes the whole item, a second delete gives null, and
        // UndeleteAsync then restores it.
        var deleted = await _client.Content.DeleteAsync(reference, new DeleteContentOptions());
        Assert.Equal(created.Key, deleted?.Key);
        Assert.False(await _client.Content.ExistsAsync(reference));
        Assert.Null(await _client.Content.DeleteAsync(reference, new DeleteContentOptions()));

        await _client.Content.UndeleteAsync(created.Key, new UndeleteContentOptions());
        Assert.True(await _client.Content.ExistsAsync(reference));
    }

    [Fact]
    public async Task VersionLifecycle()
    {
        var first = await CreateItemAsync(await CreateTypeAsync());
        // New versions are added to the existing key with only locale and properties; the content
        // type is not given again.
        var second = await _client.Content.CreateVersionAsync(new ContentItem { Key = first.Key, Locale = "en", Properties = { ["title"] = "Second" } }, new CreateVersionOptions());
        var swedish = await _client.Content.CreateVersionAsync(new ContentItem { Key = first.Key, Locale = "sv", Properties = { ["title"] = "Hej" } }, new CreateVersionOptions());

        // Versions are listed newest first: sv, created last, comes first, and the original
        // version comes last.
        Assert.Equal([swedish.Version, second.Version, first.Version], (await _client.Content.ListVersionsAsync(first.Key, new ListContentOptions())).Select(v => v.Version));
        Assert.Equal([swedish.Version], (await _client.Content.ListVersionsAsync(first.Key, new ListContentOptions { Locales = new HashSet<string> { "sv" } })).Select(v => v.Version));
        // This list spans every item on the server, so the large page size keeps this version from
        // falling outside the first page.
        Assert.Contains(await _client.Content.ListVersionsAsync(new ListContentOptions { PageSize = 1000 }), v => v.Version == second.Version);

        // The version is changed in place, addressed by key and version, and is returned with the
        // new title.
        var updated = await _client.Content.UpdateVersionAsync(new ContentItem { Key = first.Key, Version = second.Version, Locale = "en", Properties = { ["title"] = "Changed" } }, new UpdateVersionOptions());
        Assert.Equal("Changed", updated.Properties["title"]?.ToString());

        var firstReference = new ContentReference { Key = first.Key, Version = first.Version };
        var secondReference = new ContentReference { Key = first.Key, Version = second.Version };
        // Once the first version is published, publishing the second one turns the first into
        // Previous.
        await _client.Content.UpdateVersionStatusAsync(firstReference, VersionStatus.Published, new UpdateContentStatusOptions());
        Assert.Equal(VersionStatus.Published, (await _client.Content.UpdateVersionStatusAsync(secondReference, VersionStatus.Published, new UpdateContentStatusOptions())).Status);
        Assert.Equal(VersionStatus.Previous, (await _client.Content.GetAsync(firstReference, new GetContentOptions()))?.Status);
        // With DelayPublishUntil a day ahead, a publish request gives Scheduled instead of
        // Published.
        var later = new UpdateContentStatusOptions { DelayPublishUntil = DateTimeOffset.UtcNow.AddDays(1) };
        Assert.Equal(VersionStatus.Scheduled, (await _client.Content.UpdateVersionStatusAsync(new ContentReference { Key = first.Key, Version = swedish.Version }, VersionStatus.Published, later)).Status);

        // A delete by version removes only that version, and a delete by locale removes the sv
        // version, so just the second version is left.
        Assert.Equal(first.Version, (await _client.Content.DeleteAsync(firstReference, new DeleteContentOptions()))?.Version);
        Assert.Equal(swedish.Version, (await _client.Content.DeleteAsync(new ContentReference { Key = first.Key, Locale = "sv" }, new DeleteContentOptions()))?.Version);
        Assert.Equal([second.Version], (await _client.Content.ListVersionsAsync(first.Key, new ListContentOptions())).Select(v => v.Version));
    }

    [Fact]
    public async Task ContentStructure()
    {
        var page = await CreateTypeAsync();
        var parent = await CreateItemAsync(page);
        var child = await CreateItemAsync(page, parent.Key);
        // The asset's type is based on image, so it shows under parent in ListAssetsAsync and not
        // in ListItemsAsync.
        var asset = await CreateItemAsync(await CreateTypeAsync("image"), parent.Key);

        Assert.Equal([child.Key], (await _client.Content.ListItemsAsync(parent.Key, new ListItemsOptions())).Select(i => i.Key));
        Assert.Equal([asset.Key], (await _client.Content.ListAssetsAsync(parent.Key, new ListItemsOptions())).Select(i => i.Key));
        // The path runs from the top item down to and including the item asked for.
        Assert.Equal([parent.Key, child.Key], (await _client.Content.GetPathAsync(child.Key, new GetPathOptions())).Select(i => i.Key));

        // Copying an item under its own child is rejected as invalid.
        await Assert.ThrowsAsync<InvalidModelException>(() => _client.Content.CopyAsync(parent.Key, new CopyContentOptions { Parent = child.Key }));
        var target = await CreateItemAsync(page);
        var copy = await _client.Content.CopyAsync(parent.Key, new CopyContentOptions { Parent = target.Key, DisplayName = "Copy" });
        Assert.Equal([target.Key, copy.Key], (await _client.Content.GetPathAsync(copy.Key, new GetPathOptions())).Select(i => i.Key));
        Assert.Equal("Copy", (await _client.Content.GetAsync(new ContentReference { Key = copy.Key }, new GetContentOptions()))?.DisplayName);
        // Exactly one child is listed under the copy, so the copied parent brought its child
        // along.
        Assert.Single(await _client.Content.ListItemsAsync(copy.Key, new ListItemsOptions()));

        // Moving is done by a metadata update; Parent null takes the asset out from under parent,
        // and ContentType is sent along with it.
        var moved = await _client.Content.UpdateMetadataAsync(new ContentMetadata { Key = asset.Key, ContentType = asset.ContentType, Parent = null }, new UpdateContentMetadataOptions());
        Assert.Null(moved.Parent);
        Assert.Empty(await _client.Content.ListAssetsAsync(parent.Key, new ListItemsOptions()));
    }

    [Fact]
    public async Task ContentErrors()
    {
        var page = await CreateTypeAsync();
        var parent = await CreateItemAsync(page);
        // This child is what makes the plain delete of parent at the end fail.
        await CreateItemAsync(page, parent.Key);

        // For unknown keys, malformed or well-formed, Exists and Get answer false or null, while
        // listing versions throws ResourceNotFoundException.
        Assert.False(await _client.Content.ExistsAsync(new ContentReference { Key = "not-a-key" }));
        Assert.Null(await _client.Content.GetAsync(new ContentReference { Key = NewKey() }, new GetContentOptions()));
        Assert.Null(await _client.Content.GetMetadataAsync(NewKey(), new GetContentMetadataOptions()));
        await Assert.ThrowsAsync<ResourceNotFoundException>(() => _client.Content.ListVersionsAsync("not-a-key", new ListContentOptions()));
        await Assert.ThrowsAsync<ResourceNotFoundException>(() => _client.Content.ListVersionsAsync(NewKey(), new ListContentOptions()));

        // The default VersionStatus is sent as the status and is rejected with an error keyed
        // status.
        var noStatus = await Assert.ThrowsAsync<InvalidModelException>(() => _client.Content.UpdateVersionStatusAsync(new ContentReference { Key = parent.Key, Version = parent.Version }, default, new UpdateContentStatusOptions()));
        Assert.Contains("status", noStatus.Errors.Keys);
        var unknownType = await Assert.ThrowsAsync<InvalidModelException>(() => CreateItemAsync("missing-type"));
        Assert.Contains("ContentType", unknownType.Errors.Keys);
        // colour is not a property of the type, so the error is keyed Properties[colour].
        var unknownProperty = await Assert.ThrowsAsync<InvalidModelException>(() => _client.Content.CreateVersionAsync(new ContentItem { Key = parent.Key, Properties = { ["colour"] = "red" } }, new CreateVersionOptions()));
        Assert.Contains("Properties[colour]", unknownProperty.Errors.Keys);

        var parentReference = new ContentReference { Key = parent.Key };
        // Parent still has a child, so a plain delete is refused; Force deletes it anyway and
        // returns it.
        await Assert.ThrowsAsync<CmsException>(() => _client.Content.DeleteAsync(parentReference, new DeleteContentOptions()));
        Assert.NotNull(await _client.Content.DeleteAsync(parentReference, new DeleteContentOptions { Force = true }));
    }

    [Fact]
    public async Task ContentTypeUpdateThatLosesDataNeedsIgnoreDataLossWarnings()
    {
        var key = await CreateTypeAsync();
        await CreateItemAsync(key);
        // The same key without title, while the item created above holds a title value, so this
        // update would drop stored data.
        var withoutTitle = new ContentType { Key = key, BaseType = "page" };

        // The update is refused until IgnoreDataLossWarnings is set, and then the type comes back
        // with no properties.
        await Assert.ThrowsAsync<CmsException>(() => _client.ContentTypes.UpdateAsync(withoutTitle, new UpdateContentTypeOptions()));
        var updated = await _client.ContentTypes.UpdateAsync(withoutTitle, new UpdateContentTypeOptions { IgnoreDataLossWarnings = true });

        Assert.Empty(updated!.Properties);
    }

    [Fact]
    public async Task WorkspaceLifecycle()
    {
        var key = "ws-" + NewKey();
        var created = await _client.Workspaces.CreateAsync(new Workspace { Key = key, DisplayName = "Spring" }, new CreateWorkspaceOptions());

        Assert.Equal("Spring", (await _client.Workspaces.GetAsync(key, new GetWorkspaceOptions()))?.DisplayName);
        Assert.Contains(await _client.Workspaces.ListAsync(new ListWorkspaceOptions { PageSize = 1000 }), w => w.Key == key);

        // The first update sends the LastModified from creation and succeeds. The next one sends
        // that same value with no display name and is expected to fail.
        var updated = await _client.Workspaces.UpdateAsync(new Workspace { Key = key, DisplayName = "Summer", LastModified = created.LastModified }, new UpdateWorkspaceOptions());
        Assert.Equal("Summer", updated.DisplayName);
        await Assert.ThrowsAsync<CmsException>(() => _client.Workspaces.UpdateAsync(new Workspace { Key = key, LastModified = created.LastModified }, new UpdateWorkspaceOptions()));

        var missing = new Workspace { Key = "ws-" + NewKey() };
        // A workspace key that was never created is refused on update unless AllowCreate is set;
        // with it, the workspace is created and returned.
        await Assert.ThrowsAsync<CmsException>(() => _client.Workspaces.UpdateAsync(missing, new UpdateWorkspaceOptions()));
        Assert.Equal(missing.Key, (await _client.Workspaces.UpdateAsync(missing, new UpdateWorkspaceOptions { AllowCreate = true })).Key);

        Assert.NotNull(await _client.Workspaces.DeleteAsync(key, new DeleteWorkspaceOptions()));
        Assert.Null(await _client.Workspaces.GetAsync(key, new GetWorkspaceOptions()));
    }

    [Fact]
    public async Task WorkspaceItemLifecycle()
    {
        var workspace = (await _client.Workspaces.CreateAsync(new Workspace { Key = "ws-" + NewKey() }, new CreateWorkspaceOptions())).Key;
        var content = await CreateItemAsync(await CreateTypeAsync());
        // The same key-and-version reference is used to create the workspace item and later to
        // address it for get, update and delete.
        var reference = new ContentReference { Key = content.Key, Version = content.Version };

        await _client.WorkspaceItems.CreateAsync(workspace, new WorkspaceItem { Reference = reference, Comment = "first" }, new CreateWorkspaceItemOptions());
        Assert.Equal("first", (await _client.WorkspaceItems.GetAsync(workspace, reference, new GetWorkspaceItemOptions()))?.Comment);
        Assert.Single(await _client.WorkspaceItems.ListAsync(workspace, new ListWorkspaceItemOptions()));
        // An update to the item with the same reference replaces its comment.
        Assert.Equal("second", (await _client.WorkspaceItems.UpdateAsync(workspace, new WorkspaceItem { Reference = reference, Comment = "second" }, new UpdateWorkspaceItemOptions())).Comment);

        Assert.NotNull(await _client.WorkspaceItems.DeleteAsync(workspace, reference, new DeleteWorkspaceItemOptions()));
        Assert.Null(await _client.WorkspaceItems.GetAsync(workspace, reference, new GetWorkspaceItemOptions()));

        // Version "0" is expected not to exist for this content, so creating an item for it fails
        // with an error keyed Reference.
        var missingVersion = new WorkspaceItem { Reference = new ContentReference { Key = content.Key, Version = "0" } };
        var invalid = await Assert.ThrowsAsync<InvalidModelException>(() => _client.WorkspaceItems.CreateAsync(workspace, missingVersion, new CreateWorkspaceItemOptions()));
        Assert.Contains("Reference", invalid.Errors.Keys);
    }
}
