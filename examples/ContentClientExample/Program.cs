// A short example of ContentClient: pass a connection string such as
// "ServiceAddress=http://127.0.0.1:5080;ClientId=stub-client;ClientSecret=stub-secret".
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

// The program needs exactly one argument, the connection string, and exits with code 1 otherwise.
if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: ContentClientExample <connection string>");
    return 1;
}

// The `using var` declaration disposes the client when the top-level statements finish, after the
// final return.
using var client = new ContentClient(args[0]);
// The first 8 hex characters of a new Guid become a suffix, such as "texts-" plus eight
// characters, so each run uses new keys for its group and content type.
var suffix = Guid.NewGuid().ToString("N")[..8];

var group = await client.PropertyGroups.CreateAsync(new PropertyGroup { Key = "texts-" + suffix, DisplayName = "Texts" }, new CreatePropertyGroupOptions());
// The "title" property points to the group created above through the group's returned Key, so the
// group has to exist first.
var contentType = await client.ContentTypes.CreateAsync(new ContentType
{
    Key = "article-" + suffix,
    BaseType = "page",
    Properties = { ["title"] = new PropertyDefinition { Type = "string", Format = "text", Group = group.Key } },
}, new CreateContentTypeOptions());

var created = await client.Content.CreateAsync(new ContentItem
{
    Key = Guid.NewGuid().ToString("N"),
    ContentType = contentType.Key,
    Locale = "en",
    DisplayName = "Hello",
    Properties = { ["title"] = "Hello, world" },
}, new CreateContentOptions());
// Publishes the version that CreateAsync returned, addressed by its key and version together.
await client.Content.UpdateVersionStatusAsync(new ContentReference { Key = created.Key, Version = created.Version }, VersionStatus.Published, new UpdateContentStatusOptions());

// The item is read back by key and locale without a version. It may be null, so the lines below
// use null-conditional access.
var item = await client.Content.GetAsync(new ContentReference { Key = created.Key, Locale = "en" }, new GetContentOptions());
Console.WriteLine($"Content item {item?.Key}, version {item?.Version}: {item?.Status}, title '{item?.Properties["title"]}'");
foreach (var type in await client.ContentTypes.ListAsync(new ListContentTypeOptions()))
{
    Console.WriteLine($"Content type {type.Key}: {string.Join(", ", type.Properties.Keys)}");
}

return 0;
