/*
 * Builds a minimal ASP.NET Core web app that answers a CMS API under /_cms/preview1 from an
 * in-memory Store. Property formats are read once from propertyformats.json next to the app. A
 * client-credentials token endpoint hands out random bearer tokens that last an hour, and
 * middleware refuses any /_cms request without a live token. Content types and property groups
 * share one generic keyed CRUD mapping whose check callbacks refuse to delete items still in use.
 * For content types, that check also refuses updates that drop properties content has values for,
 * unless ignoreDataLossWarnings is True. Package imports run on a background task under the store
 * lock, accept only manifest JSON and report through a job that the client polls.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json;
using Dalnonix.Cms;
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace CmsStub;

/// <summary>
/// Builds the stand-in CMS server: sign-in, property formats, content types, property groups and packages here,
/// content and workspaces in <see cref="ContentEndpoints"/>.
/// </summary>
public static class StubServer
{
    public const string ApiPath = "/_cms/preview1";

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var app = builder.Build();
        var store = new Store
        {
            PropertyFormats = JsonSerializer.Deserialize<List<PropertyFormat>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "propertyformats.json")), Store.JsonOptions)!
        };

        MapSignIn(app, app.Configuration["Stub:ClientId"], app.Configuration["Stub:ClientSecret"]);
        var api = app.MapGroup(ApiPath);
        MapPropertyFormats(api, store);
        MapKeyed(api, "/contenttypes", store, store.ContentTypes, type => type.Key, (old, type, request) => CheckContentType(store, old, type, request));
        MapKeyed(api, "/propertygroups", store, store.PropertyGroups, group => group.Key, (old, group, request) =>
            group is null && store.ContentTypes.Values.FirstOrDefault(t => t.Properties.Values.Any(p => string.Equals(p.Group, old!.Key, StringComparison.OrdinalIgnoreCase))) is { } user
                ? Conflict($"The property group '{old!.Key}' is used by the content type '{user.Key}'.")
                : null);
        MapPackages(api, store);
        ContentEndpoints.Map(api, store);
        return app;
    }

    private static void MapSignIn(WebApplication app, string? clientId, string? clientSecret)
    {
        var tokens = new ConcurrentDictionary<string, DateTimeOffset>();
        app.MapPost("/oauth/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "client_credentials")
            {
                return Results.Problem(statusCode: 400, title: "unsupported_grant_type", detail: "Only the client_credentials grant is supported.");
            }

            if (string.IsNullOrEmpty(clientId) || form["client_id"] != clientId || form["client_secret"] != clientSecret)
            {
                return Results.Problem(statusCode: 401, title: "invalid_client", detail: "The client credentials are not valid.");
            }

            var token = Guid.NewGuid().ToString("N");
            tokens[token] = DateTimeOffset.UtcNow.AddHours(1);
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        });

        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/_cms")
                && !(AuthenticationHeaderValue.TryParse(context.Request.Headers.Authorization, out var authorization)
                     && authorization.Scheme == "Bearer"
                     && tokens.TryGetValue(authorization.Parameter ?? "", out var expires)
                     && expires > DateTimeOffset.UtcNow))
            {
                await Results.Problem(statusCode: 401, detail: "A valid bearer token is required.").ExecuteAsync(context);
                return;
            }

            await next(context);
        });
    }

    private static void MapPropertyFormats(RouteGroupBuilder api, Store store)
    {
        api.MapGet("/propertyformats", (HttpRequest request, bool allowDeleted = false) =>
            Page(store.PropertyFormats.Where(format => allowDeleted || !format.Deleted), request));
        api.MapGet("/propertyformats/{key}", (string key, bool allowDeleted = false) =>
            store.PropertyFormats.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase) && (allowDeleted || !f.Deleted)) is { } format
                ? Results.Ok(format)
                : NotFound("property format", key));
    }

    /// <summary>
    /// Maps list, get, create, update and delete of items stored by key; <paramref name="check"/> gets the stored item
    /// and the new one (null on delete) and answers a problem to refuse the change.
    /// </summary>
    private static void MapKeyed<T>(RouteGroupBuilder api, string path, Store store, Dictionary<string, T> items, Func<T, string> keyOf, Func<T?, T?, HttpRequest, IResult?> check)
        where T : class
    {
        api.MapGet(path, (HttpRequest request) =>
        {
            lock (store) return Page(items.Values.OrderBy(keyOf, StringComparer.OrdinalIgnoreCase).ToList(), request);
        });
        api.MapMethods(path + "/{key}", ["GET", "HEAD"], (string key) =>
        {
            lock (store) return items.TryGetValue(key, out var item) ? Results.Ok(item) : NotFound(path.Trim('/'), key);
        });
        api.MapPost(path, (T item, HttpRequest request) =>
        {
            lock (store)
            {
                if ((Validate(item) ?? check(null, item, request)) is { } problem) return problem;
                if (items.ContainsKey(keyOf(item))) return Conflict($"The key '{keyOf(item)}' is taken.");
                items[keyOf(item)] = item;
                return Results.Created($"{ApiPath}{path}/{keyOf(item)}", item);
            }
        });
        api.MapPut(path + "/{key}", (string key, T item, HttpRequest request) =>
        {
            lock (store)
            {
                if (!string.Equals(key, keyOf(item), StringComparison.OrdinalIgnoreCase)) return Invalid("Key", "The key of the item does not match the path.");
                var exists = items.TryGetValue(key, out var old);
                if (!exists && request.Headers.IfMatch == "*") return PreconditionFailed($"The key '{key}' does not exist.");
                if ((Validate(item) ?? check(old, item, request)) is { } problem) return problem;
                items.Remove(key);
                items[keyOf(item)] = item;
                return exists ? Results.Ok(item) : Results.Created($"{ApiPath}{path}/{keyOf(item)}", item);
            }
        });
        api.MapDelete(path + "/{key}", (string key, HttpRequest request) =>
        {
            lock (store)
            {
                if (!items.TryGetValue(key, out var item)) return NotFound(path.Trim('/'), key);
                if (check(item, null, request) is { } problem) return problem;
                items.Remove(key);
                return Results.Ok(item);
            }
        });
    }

    private static IResult? CheckContentType(Store store, ContentType? old, ContentType? type, HttpRequest request)
    {
        if (type is null)
        {
            return store.Content.Values.Any(item => string.Equals(item.Metadata.ContentType, old!.Key, StringComparison.OrdinalIgnoreCase))
                ? Conflict($"The content type '{old!.Key}' is used by content.")
                : null;
        }

        if (store.CheckContentType(type) is { Count: > 0 } errors)
        {
            return Results.ValidationProblem(errors, "The content type is not valid.");
        }

        // Removing a property that stored content has a value for loses that data.
        var used = old?.Properties.Keys.Where(name => !type.Properties.ContainsKey(name)).FirstOrDefault(name => store.Content.Values.Any(item =>
            string.Equals(item.Metadata.ContentType, type.Key, StringComparison.OrdinalIgnoreCase) && item.Versions.Any(v => v.Properties.ContainsKey(name))));
        return used is not null && request.Query["ignoreDataLossWarnings"] != "True"
            ? Conflict($"Removing the property '{used}' loses the values that content has stored in it; set ignoreDataLossWarnings to update anyway.")
            : null;
    }

    private static void MapPackages(RouteGroupBuilder api, Store store)
    {
        api.MapPost("/packages", async (HttpRequest request) =>
        {
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            body.Position = 0;
            var job = new PackageJob { Key = Guid.NewGuid().ToString("N"), Status = PackageJobStatus.Pending };
            lock (store) store.Jobs[job.Key] = job;
            var mediaType = MediaTypeHeaderValue.TryParse(request.ContentType, out var contentType) ? contentType.MediaType : null;
            _ = Task.Run(() => RunImport(store, job, mediaType, body));
            return Results.Accepted($"{ApiPath}/packages/{job.Key}", job);
        });
        api.MapGet("/packages/{key}", (string key) =>
        {
            lock (store) return store.Jobs.TryGetValue(key, out var job) ? Results.Ok(job) : NotFound("package job", key);
        });
        api.MapGet("/packages", (HttpRequest request) =>
        {
            if (!request.Headers.Accept.ToString().Contains(MediaTypes.ManifestMediaType.MediaType!))
            {
                return Results.Problem(statusCode: 406, detail: $"Packages are exported as {MediaTypes.ManifestMediaType.MediaType}.");
            }

            lock (store)
            {
                var manifest = new Manifest { ContentTypes = [.. store.ContentTypes.Values], PropertyGroups = [.. store.PropertyGroups.Values] };
                return Results.Json(manifest, Store.JsonOptions, MediaTypes.ManifestMediaType.MediaType);
            }
        });
    }

    private static void RunImport(Store store, PackageJob job, string? mediaType, Stream body)
    {
        lock (store)
        {
            job.Status = PackageJobStatus.Running;
            if (mediaType == MediaTypes.EpiserverDataMediaType.MediaType)
            {
                job.Errors.Add(new ImportPackageMessage("package", "This CMS stand-in cannot read EpiserverData packages.", null));
            }
            else if (mediaType != MediaTypes.ManifestMediaType.MediaType)
            {
                job.Errors.Add(new ImportPackageMessage("package", $"The package type '{mediaType}' is not supported.", null));
            }
            else
            {
                Import(store, job, body);
            }

            job.Status = job.Errors.Count > 0 ? PackageJobStatus.Faulted : PackageJobStatus.Completed;
        }
    }

    private static void Import(Store store, PackageJob job, Stream body)
    {
        Manifest? manifest;
        try
        {
            manifest = JsonSerializer.Deserialize<Manifest>(body, Store.JsonOptions);
        }
        catch (JsonException exception)
        {
            job.Errors.Add(new ImportPackageMessage("manifest", exception.Message, null));
            return;
        }

        manifest ??= new Manifest();
        var errors = manifest.PropertyGroups.SelectMany(group => ErrorsOf(group, "propertyGroups", group.Key))
            .Concat(manifest.ContentTypes.SelectMany(type => ErrorsOf(type, "contentTypes", type.Key)
                .Concat(store.CheckContentType(type, manifest.PropertyGroups.Select(g => g.Key)).SelectMany(e => e.Value.Select(m => new ImportPackageMessage("contentTypes", $"{e.Key}: {m}", type.Key))))));
        job.Errors.AddRange(errors);
        if (job.Errors.Count > 0)
        {
            return;
        }

        foreach (var group in manifest.PropertyGroups)
        {
            store.PropertyGroups[group.Key] = group;
            job.Messages.Add(new ImportPackageMessage("propertyGroups", "Imported.", group.Key));
        }

        foreach (var type in manifest.ContentTypes)
        {
            store.ContentTypes[type.Key] = type;
            job.Messages.Add(new ImportPackageMessage("contentTypes", "Imported.", type.Key));
        }
    }

    private static IEnumerable<ImportPackageMessage> ErrorsOf(object model, string section, string key)
    {
        return ModelValidator.TryValidate(model, out var results)
            ? []
            : results.Select(r => new ImportPackageMessage(section, r.ErrorMessage ?? "The item is not valid.", key));
    }

    internal static IResult Page<T>(IEnumerable<T> items, HttpRequest request)
    {
        int.TryParse(request.Query["pageIndex"], out var pageIndex);
        var pageSize = int.TryParse(request.Query["pageSize"], out var size) ? size : 100;
        return Results.Ok(new { items = items.Skip(pageIndex * pageSize).Take(pageSize).ToList() });
    }

    internal static IResult? Validate(object model)
    {
        try
        {
            ModelValidator.Validate(model);
            return null;
        }
        catch (InvalidModelException exception)
        {
            return Results.ValidationProblem(exception.Errors, exception.Message);
        }
    }

    internal static IResult Invalid(string member, string message)
    {
        var errors = new ModelErrorDictionary();
        errors.Append(member, message);
        return Results.ValidationProblem(errors, message);
    }

    internal static IResult NotFound(string what, string key) => Results.Problem(statusCode: 404, detail: $"The {what} '{key}' does not exist.");

    internal static IResult Conflict(string detail) => Results.Problem(statusCode: 409, detail: detail);

    internal static IResult PreconditionFailed(string detail) => Results.Problem(statusCode: 412, detail: detail);
}
