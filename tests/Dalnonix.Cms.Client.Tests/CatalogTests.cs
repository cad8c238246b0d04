/*
 * Integration tests that drive a ContentClient against the StubFixture server. They cover sign-in
 * by connection string and by dependency injection, property formats, the lifecycle of content
 * types and property groups, and manifest import and export. Each test builds its own client from
 * the shared fixture and makes random keys with NewKey, so tests in the same collection can share
 * one server without clashing over keys. Several tests first provoke a refusal and then remove its
 * cause or set the option that overrides it, so the order of calls inside them matters.
 */
using Dalnonix.Cms.DependencyInjection;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Client.Tests;

/// <summary>
/// Connecting, property formats, content types, property groups and packages, against the CMS stand-in.
/// </summary>
[Collection(StubCollection.Name)]
public sealed class CatalogTests(StubFixture stub) : IDisposable
{
    /// <summary>
    /// xUnit creates one class instance per test, so each test gets a fresh client, which Dispose
    /// releases afterwards.
    /// </summary>
    private readonly ContentClient _client = new(stub.ConnectionString);

    public void Dispose() => _client.Dispose();

    /// <summary>
    /// Keys are the prefix plus the first 12 hex digits of a new GUID, for example "article"
    /// followed by 12 digits, so items that outlive a test on the shared server do not collide with
    /// later runs.
    /// </summary>
    private static string NewKey(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    [Fact]
    public async Task ConnectsWithConnectionStringAndToken()
    {
        // A successful list call is the proof of sign-in here; the "text" format is expected among
        // the formats the server knows.
        var formats = await _client.PropertyFormats.ListAsync(new ListPropertyFormatOptions());

        Assert.Contains(formats, format => format.Key == "text");
    }

    [Fact]
    public async Task ConnectsThroughDependencyInjectionAndReusesToken()
    {
        // The counter is added to the HTTP pipeline of the registered client, so it sees every
        // request that client sends, token requests included.
        var counter = new TokenRequestCounter();
        var services = new ServiceCollection();
        services.AddDalnonixCmsContentClientPreview1(options =>
        {
            options.ServiceAddress = stub.ServiceAddress;
            options.Oauth = new OauthOptions { ClientId = StubFixture.ClientId, ClientSecret = StubFixture.ClientSecret };
        }).AddHttpMessageHandler(() => counter);
        // await using disposes the provider, and with it the client it created, when the test
        // ends.
        await using var provider = services.BuildServiceProvider();

        var client = provider.GetRequiredService<ContentClient>();

        // Two API calls are made, and exactly one token request is allowed, so the token fetched
        // for the first call must be reused for the second.
        Assert.NotNull(await client.PropertyFormats.GetAsync("text", new GetPropertyFormatOptions()));
        Assert.NotEmpty(await client.PropertyFormats.ListAsync(new ListPropertyFormatOptions()));
        Assert.Equal(1, counter.TokenRequests);
    }

    /// <summary>
    /// Counts the requests to /oauth/token that pass through it and forwards every request
    /// unchanged to the inner handler.
    /// </summary>
    private sealed class TokenRequestCounter : DelegatingHandler
    {
        public int TokenRequests { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the path is compared, so a token request to any host counts.
            TokenRequests += request.RequestUri!.AbsolutePath == "/oauth/token" ? 1 : 0;
            return base.SendAsync(request, cancellationToken);
        }
    }

    [Fact]
    public async Task WrongCredentialsAreRefused()
    {
        // The client id is right but the secret is not, so sign-in fails and the first API call
        // surfaces that as a CmsException.
        using var client = new ContentClient(stub.ServiceAddress, StubFixture.ClientId, "wrong");

        var exception = await Assert.ThrowsAsync<CmsException>(() => client.ContentTypes.ExistsAsync("any"));
        Assert.Contains("credentials", exception.Message);
    }

    [Fact]
    public async Task DeletedPropertyFormatsNeedAllowDeleted()
    {
        Assert.Equal("integer", (await _client.PropertyFormats.GetAsync("number", new GetPropertyFormatOptions()))?.DataType);
        // A deleted format reads as absent (null, not an exception) until AllowDeleted is set, and
        // then it comes back with Deleted true.
        Assert.Null(await _client.PropertyFormats.GetAsync("legacyHtml", new GetPropertyFormatOptions()));
        Assert.True((await _client.PropertyFormats.GetAsync("legacyHtml", new GetPropertyFormatOptions { AllowDeleted = true }))?.Deleted);
        // The list must also filter out deleted formats when AllowDeleted is not set, not just the
        // single get.
        Assert.DoesNotContain(await _client.PropertyFormats.ListAsync(new ListPropertyFormatOptions()), format => format.Deleted);
    }

    [Fact]
    public async Task ContentTypeLifecycle()
    {
        var key = NewKey("article");
        // Properties is filled by a collection initializer; the same object is changed later and
        // sent again as the update.
        var contentType = new ContentType { Key = key, BaseType = "page", Properties = { ["title"] = new PropertyDefinition { Type = "string", Format = "text" } } };

        await _client.ContentTypes.CreateAsync(contentType, new CreateContentTypeOptions());
        Assert.True(await _client.ContentTypes.ExistsAsync(key));
        Assert.Contains(await _client.ContentTypes.ListAsync(new ListContentTypeOptions()), type => type.Key == key);

        contentType.Properties["summary"] = new PropertyDefinition { Type = "string" };
        await _client.ContentTypes.UpdateAsync(contentType, new UpdateContentTypeOptions());
        // Assert.Equal compares in order, so the server must keep the property added by the update
        // after the original one.
        Assert.Equal(["title", "summary"], (await _client.ContentTypes.GetAsync(key, new GetContentTypeOptions()))!.Properties.Keys);

        Assert.Equal(key, (await _client.ContentTypes.DeleteAsync(key, new DeleteContentTypeOptions()))?.Key);
        Assert.False(await _client.ContentTypes.ExistsAsync(key));
        Assert.Null(await _client.ContentTypes.GetAsync(key, new GetContentTypeOptions()));
        // A second delete of a key that is already gone returns null rather than throwing, just as
        // get does.
        Assert.Null(await _client.ContentTypes.DeleteAsync(key, new DeleteContentTypeOptions()));
    }

    [Fact]
    public async Task PropertyGroupLifecycle()
    {
        var key = NewKey("seo");

        await _client.PropertyGroups.CreateAsync(new PropertyGroup { Key = key, DisplayName = "SEO" }, new CreatePropertyGroupOptions());
        Assert.True(await _client.PropertyGroups.ExistsAsync(key));
        Assert.Contains(await _client.PropertyGroups.ListAsync(new ListPropertyGroupOptions()), group => group.Key == key);

        await _client.PropertyGroups.UpdateAsync(new PropertyGroup { Key = key, DisplayName = "Search" }, new UpdatePropertyGroupOptions());
        Assert.Equal("Search", (await _client.PropertyGroups.GetAsync(key, new GetPropertyGroupOptions()))?.DisplayName);

        // A group that a content type uses stays until the content type is gone.
        var typeKey = NewKey("page");
        // The keywords property puts the new group in use, so deleting the group must fail until
        // this content type is deleted.
        await _client.ContentTypes.CreateAsync(new ContentType { Key = typeKey, Properties = { ["keywords"] = new PropertyDefinition { Type = "string", Group = key } } }, new CreateContentTypeOptions());
        await Assert.ThrowsAsync<CmsException>(() => _client.PropertyGroups.DeleteAsync(key, new DeletePropertyGroupOptions()));
        await _client.ContentTypes.DeleteAsync(typeKey, new DeleteContentTypeOptions());

        Assert.NotNull(await _client.PropertyGroups.DeleteAsync(key, new DeletePropertyGroupOptions()));
        Assert.Null(await _client.PropertyGroups.GetAsync(key, new GetPropertyGroupOptions()));
    }

    [Fact]
    public async Task CreateAndUpdateErrors()
    {
        var key = NewKey("news");
        // "missing-group" is not a stored group, so validation fails, and the error is keyed by
        // the property's path, Properties[body].Group.
        var contentType = new ContentType { Key = key, Properties = { ["body"] = new PropertyDefinition { Type = "string", Group = "missing-group" } } };

        var invalid = await Assert.ThrowsAsync<InvalidModelException>(() => _client.ContentTypes.CreateAsync(contentType, new CreateContentTypeOptions()));
        Assert.Contains("Properties[body].Group", invalid.Errors.Keys);

        contentType.Properties["body"].Group = null;
        // Without the group the type is valid, but its key was never created, so a plain update is
        // refused; AllowCreate lets the same update create it.
        await Assert.ThrowsAsync<CmsException>(() => _client.ContentTypes.UpdateAsync(contentType, new UpdateContentTypeOptions()));
        await _client.ContentTypes.UpdateAsync(contentType, new UpdateContentTypeOptions { AllowCreate = true });
        // Now that the key exists, a create with it is refused with a message saying the key is
        // taken.
        var taken = await Assert.ThrowsAsync<CmsException>(() => _client.ContentTypes.CreateAsync(contentType, new CreateContentTypeOptions()));
        Assert.Contains("taken", taken.Message);

        // The same rule holds for property groups: updating a group under a fresh key fails
        // without AllowCreate.
        await Assert.ThrowsAsync<CmsException>(() => _client.PropertyGroups.UpdateAsync(new PropertyGroup { Key = NewKey("g") }, new UpdatePropertyGroupOptions()));
    }

    [Fact]
    public async Task ImportsThenExportsManifest()
    {
        var groupKey = NewKey("media");
        var typeKey = NewKey("photo");
        // The type's property refers to a group defined in the same manifest, so import validation
        // must accept groups the manifest brings along, not only groups already stored.
        var manifest = new Manifest
        {
            PropertyGroups = [new PropertyGroup { Key = groupKey }],
            ContentTypes = [new ContentType { Key = typeKey, BaseType = "image", Properties = { ["alt"] = new PropertyDefinition { Type = "string", Group = groupKey } } }],
        };

        // The result carries the job's errors and messages; a message whose Identifier is the type
        // key shows the type was imported.
        var result = await _client.Packages.ImportManifestAsync(manifest, new ImportPackageOptions());

        Assert.Empty(result.Errors);
        Assert.Contains(result.Messages, message => message.Identifier == typeKey);
        // The export holds everything on the server, items of other tests included, so the checks
        // look for this test's keys with Contains.
        var exported = await _client.Packages.ExportManifestAsync(new ExportPackageOptions());
        Assert.Contains(exported.ContentTypes, type => type.Key == typeKey && type.Properties["alt"].Group == groupKey);
        Assert.Contains(exported.PropertyGroups, group => group.Key == groupKey);

        using var stream = new MemoryStream();
        await _client.Packages.ExportAsync(stream, PackageType.Manifest, new ExportPackageOptions { FormatOutput = true });
        // The expected text has the camel-case name key and a space after the colon, as formatted
        // output writes it.
        Assert.Contains($"\"key\": \"{typeKey}\"", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
    }

    [Fact]
    public async Task ImportFaultsWithErrors()
    {
        // The format "unknown" names no property format, so the job reports an error for it rather
        // than the call throwing; both results are checked at the end.
        var invalid = new Manifest { ContentTypes = [new ContentType { Key = NewKey("bad"), Properties = { ["x"] = new PropertyDefinition { Type = "string", Format = "unknown" } } }] };
        var manifestResult = await _client.Packages.ImportManifestAsync(invalid, new ImportPackageOptions());

        // The bytes are not checked as content here; the package type alone is expected to produce
        // the error asserted below.
        using var stream = new MemoryStream([0x50, 0x4b, 0x03, 0x04]);
        var episerverResult = await _client.Packages.ImportAsync(stream, PackageType.EpiserverData, new ImportPackageOptions());

        Assert.Contains(manifestResult.Errors, error => error.Message.Contains("'unknown' does not exist"));
        Assert.Contains(episerverResult.Errors, error => error.Message.Contains("cannot read EpiserverData"));
    }
}
