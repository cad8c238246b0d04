/*
 * Tests rules the client enforces locally: paging bounds on list calls, how option objects become
 * query strings, member paths in nested validation errors, and connection string parsing. The
 * query string and parsing tests need no client at all.
 */
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Client.Tests;

/// <summary>
/// The rules that the client checks before it sends anything: this client has no server behind it.
/// </summary>
public class RulesTests
{
    private static ContentClient CreateOfflineClient() => new(new CmsClientOptions { ServiceAddress = new Uri("http://127.0.0.1:9") });

    [Fact]
    public async Task ListOptionsOutOfBoundsAreRefused()
    {
        using var client = CreateOfflineClient();

        // A negative page index and a page size of 10001 must both be refused with
        // ArgumentOutOfRangeException, checked on two different resource clients.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.ContentTypes.ListAsync(new ListContentTypeOptions { PageIndex = -1 }));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.Workspaces.ListAsync(new ListWorkspaceOptions { PageSize = 10001 }));
    }

    [Fact]
    public void OptionsBecomeQueryStringWithoutDefaults()
    {
        // Only values that were set appear: the page size of 5 and both locales joined by a comma,
        // while the unset page index is omitted. Options with nothing set leave "/items"
        // unchanged, with no question mark.
        var listPath = new RequestPath("/items").WithQueryString(new ListContentOptions { PageSize = 5, Locales = new HashSet<string> { "en", "sv" } }).ToString();
        var deletePath = new RequestPath("/items").WithQueryString(new DeleteContentOptions()).ToString();

        Assert.Contains("locales=en,sv", listPath);
        Assert.Contains("pagesize=5", listPath);
        Assert.DoesNotContain("pageindex", listPath);
        Assert.Equal("/items", deletePath);
    }

    [Fact]
    public async Task NestedValidationErrorsNameTheirMember()
    {
        using var client = CreateOfflineClient();
        // The title definition has no Type, so validation fails, and the error key spells the path
        // through the dictionary key as "Properties[title].Type".
        var contentType = new ContentType { Key = "article", Properties = { ["title"] = new PropertyDefinition() } };

        var exception = await Assert.ThrowsAsync<InvalidModelException>(() => client.ContentTypes.CreateAsync(contentType, new CreateContentTypeOptions()));

        Assert.Same(contentType, exception.Model);
        Assert.Contains("Properties[title].Type", exception.Errors.Keys);
    }

    [Fact]
    public void ConnectionStringIsParsed()
    {
        // Keys match regardless of case, as the mixed spellings show; a string without
        // ServiceAddress throws ArgumentException.
        var options = CmsClientOptions.ParseConnectionString("serviceaddress=http://127.0.0.1:5080;CLIENTID=id;ClientSecret=secret");

        Assert.Equal(new Uri("http://127.0.0.1:5080"), options.ServiceAddress);
        Assert.Equal("id", options.Oauth.ClientId);
        Assert.Equal("secret", options.Oauth.ClientSecret);
        Assert.Throws<ArgumentException>(() => CmsClientOptions.ParseConnectionString("ClientId=id;ClientSecret=secret"));
    }
}
