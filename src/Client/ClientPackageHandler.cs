/*
 * Imports and exports CMS packages through a remote packages endpoint. An import posts the
 * caller's stream with a content type chosen from the package type. If the service answers 202
 * Accepted, it returns a job, and the handler polls that job every 500 ms until it completes,
 * faults or is canceled. Otherwise the import result is read straight from the response body.
 * Manifest imports first serialize the manifest into memory and then reuse that stream path.
 * Manifest exports fetch the manifest with a GET and write it to the caller's stream.
 */
using Dalnonix.Cms.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Dalnonix.Cms.Preview1.Content;

internal sealed class ClientPackageHandler : IPackageHandler
{
    private const string PackagesPath = "/_cms/preview1/packages";
    /// <summary>
    /// Web defaults mean camelCase names and case-insensitive matching; one shared instance serves
    /// every job and result read in this class.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

    private readonly IHttpPipeline _httpPipeline;
    private readonly IContentSerializer _contentSerializer;

    public ClientPackageHandler(
        IHttpPipeline httpPipeline,
        IContentSerializer contentSerializer)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        _contentSerializer = contentSerializer;
    }

    public async Task<ImportPackageResult> ImportManifestAsync(Manifest manifest, ImportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(manifest, nameof(manifest));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        ModelValidator.Validate(options, nameOfParameter: nameof(options));

        using var stream = new MemoryStream();
        await _contentSerializer.SerializeAsync(stream, manifest, cancellationToken: cancellationToken);
        // The buffer must be rewound after writing, or StreamContent would start at the end and
        // send an empty body. The using keeps the stream open until the awaited import has
        // finished.
        stream.Position = 0;

        return await ImportAsync(stream, PackageType.Manifest, options, cancellationToken);
    }

    public async Task<ImportPackageResult> ImportAsync(Stream stream, PackageType packageType, ImportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        // The stream becomes the request body as it is, so it must be readable; its position is
        // not reset here.
        if (!stream.CanRead)
        {
            throw new NotSupportedException("The stream does not support read operation.");
        }

        ModelValidator.Validate(packageType, nameOfParameter: nameof(packageType));
        ModelValidator.Validate(options, nameOfParameter: nameof(options));

        var path = new RequestPath(PackagesPath).WithQueryString(options);
        var request = new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = new StreamContent(stream)
        };

        // Manifest and the other recognised package type each get their own content type; any
        // other value leaves the content type unset.
        if (packageType == PackageType.Manifest)
        {
            request.Content.Headers.ContentType = MediaTypes.ManifestMediaType;
        }

        if (packageType == PackageType.EpiserverData)
        {
            request.Content.Headers.ContentType = MediaTypes.EpiserverDataMediaType;
        }

        var response = await _httpPipeline.ProcessAsync(CreateRequest(request), cancellationToken);

        // This check runs before the Accepted test, so job polling is reached only after it has
        // passed.
        response.EnsureSuccessStatusCode();

        if (response.Message.StatusCode == HttpStatusCode.Accepted)
        {
            var job = await response.Message.Content.ReadFromJsonAsync<PackageJob>(JsonOptions, cancellationToken)
                        ?? throw new CmsException("An unexpected response was returned from service when importing the package.");

            while (true)
            {
                // Each pass replaces job with a fresh status. A null from GetJobStatusAsync
                // (invalid key or 404) stops the import with an exception that names the key.
                job = await GetJobStatusAsync(job.Key, cancellationToken)
                        ?? throw new CmsException($"An unexpected exception happened when importing the package. The job key '{job.Key}' cannot be found.");

                if (job.Status == PackageJobStatus.Completed)
                {
                    return job.ToImportPackageResult();
                }

                // A faulted job is reported as a result, not an exception; its Errors carry each
                // job error's section, message and identifier.
                if (job.Status == PackageJobStatus.Faulted)
                {
                    return new ImportPackageResult
                    {
                        Errors = job.Errors
                                    .Select(e => new ImportPackageMessage(e.Section, e.Message, e.Identifier))
                                    .ToList()
                    };
                }

                if (job.Status == PackageJobStatus.Canceled)
                {
                    return ImportPackageResult.Canceled;
                }

                // The loop has no attempt limit. It ends only on a terminal status, an exception,
                // or cancellation of this delay through the token.
                await Task.Delay(500, cancellationToken);
            }
        }

        // Any other success status carries the result directly in the body; a null body becomes a
        // default ImportPackageResult.
        return await response.Message.Content.ReadFromJsonAsync<ImportPackageResult>(JsonOptions, cancellationToken)
                ?? new ImportPackageResult();
    }

    public async Task<IManifest> ExportManifestAsync(ExportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        // IncludeReadOnly is forwarded, with the value from ExportPackageOptions.Default as its
        // default.
        var path = new RequestPath(PackagesPath)
            .WithQueryString(
                nameof(ExportPackageOptions.IncludeReadOnly),
                options.IncludeReadOnly,
                ExportPackageOptions.Default.IncludeReadOnly);

        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Get, path)).WithMediaType(MediaTypes.ManifestMediaType);

        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();

        return await _contentSerializer.ReadAsManifestAsync(response.Message, cancellationToken);
    }

    public async Task ExportAsync(Stream stream, PackageType packageType, ExportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (!stream.CanWrite)
        {
            throw new NotSupportedException("The stream does not support write operation.");
        }

        ModelValidator.Validate(packageType, nameOfParameter: nameof(packageType));

        // Only manifests can be exported. FormatOutput sets indentation of the written output, and
        // any other package type throws InvalidModelException.
        if (packageType == PackageType.Manifest)
        {
            var manifest = await ExportManifestAsync(options, cancellationToken);

            await _contentSerializer.SerializeAsync(stream, manifest, new ContentSerializerOptions { WriteIndented = options.FormatOutput }, cancellationToken);
        }
        else
        {
            throw new InvalidModelException($"The package type '{packageType}' is not supported yet.");
        }
    }

    private async Task<PackageJob?> GetJobStatusAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key, nameof(key));

        // A job key from a response that fails this check yields null, which the polling loop
        // turns into an exception.
        if (!IsValidKey(key))
        {
            return null;
        }

        RequestPath path = new RequestPath(PackagesPath, key);

        var request = CreateRequest(new HttpRequestMessage(HttpMethod.Get, path));
        var response = await _httpPipeline.ProcessAsync(request, cancellationToken);

        if (response.IsNotFound())
        {
            return null;
        }

        response.EnsureSuccessStatusCode();

        return await response.Message.Content.ReadFromJsonAsync<PackageJob>(JsonOptions, cancellationToken);
    }

    /// <summary>
    /// Accepts only 32 hex digits in Guid "N" form that parse to a GUID other than Guid.Empty. For
    /// example, a hyphenated 36-character GUID fails the length test.
    /// </summary>
    private static bool IsValidKey(string? key) => key != null && key.Length == 32 && Guid.TryParseExact(key, "N", out var value) && value != Guid.Empty;

    private static HttpRequest CreateRequest(HttpRequestMessage message) => new HttpRequest(message)
    {
        ClientName = "Content"
    };
}
