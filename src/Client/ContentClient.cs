using System.Net.Http;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Pipeline;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Client for the Content services.
/// </summary>
public sealed class ContentClient : IDisposable
{
    /// <summary>
    /// Shared by every repository below, so it is released only through Dispose.
    /// </summary>
    private readonly IHttpPipeline _httpPipeline;

    /// <summary>
    /// Instantiates a new <see cref="ContentClient"/> using the provided options.
    /// </summary>
    /// <param name="options">Defines service configuration.</param>
    /// <exception cref="ArgumentNullException"><paramref name="options"/> is <c>null</c>.</exception>
    public ContentClient(CmsClientOptions options) : this(HttpPipeline.Create(options))
    {
    }

    /// <summary>
    /// Instantiates a new <see cref="ContentClient"/> using the provided connection string.
    /// </summary>
    /// <param name="connectionString">The service configuration.</param>
    /// <exception cref="ArgumentNullException"><paramref name="connectionString"/> is <c>null</c>.</exception>
    public ContentClient(string connectionString)
        : this(CmsClientOptions.ParseConnectionString(connectionString ?? throw new ArgumentNullException(nameof(connectionString))))
    {
    }

    /// <summary>
    /// Instantiates a new <see cref="ContentClient"/> using the provided parameters.
    /// </summary>
    /// <param name="serviceAddress">The service address.</param>
    /// <param name="clientId">The OAuth client id</param>
    /// <param name="clientSecret">The OAuth client secret</param>
    /// <exception cref="ArgumentNullException">One of the parameters is <c>null</c>.</exception>
    public ContentClient(Uri serviceAddress, string clientId, string clientSecret)
        : this(new CmsClientOptions
        {
            ServiceAddress = serviceAddress ?? throw new ArgumentNullException(nameof(serviceAddress)),
            Oauth = new OauthOptions
            {
                ClientId = clientId ?? throw new ArgumentNullException(nameof(clientId)),
                ClientSecret = clientSecret ?? throw new ArgumentNullException(nameof(clientSecret)),
            }
        })
    {
    }

    /// <summary>
    /// Instantiates a new <see cref="ContentClient"/> using the provided <see cref="HttpClient"/> and options.
    /// </summary>
    /// <param name="httpClient">The <see cref="HttpClient"/> to use.</param>
    /// <param name="options">Defines service configuration.</param>
    /// <exception cref="ArgumentNullException">One of the parameters is <c>null</c>.</exception>
    public ContentClient(HttpClient httpClient, CmsClientOptions options)
        : this(HttpPipeline.Create(httpClient, options))
    {
    }

    /// <summary>
    /// All public constructors end here. One pipeline and one serializer are built once and shared
    /// by every repository, so disposing the client affects all of them.
    /// </summary>
    private ContentClient(IHttpPipeline httpPipeline)
    {
        _httpPipeline = httpPipeline ?? throw new ArgumentNullException(nameof(httpPipeline));
        var contentSerializer = new ContentSerializer();

        PropertyFormats = new ClientPropertyFormatRepository(httpPipeline, contentSerializer);
        ContentTypes = new ClientContentTypeRepository(httpPipeline, contentSerializer);
        Content = new ClientContentRepository(httpPipeline, contentSerializer);
        PropertyGroups = new ClientPropertyGroupRepository(httpPipeline, contentSerializer);
        Workspaces = new ClientWorkspaceRepository(httpPipeline, contentSerializer);
        WorkspaceItems = new ClientWorkspaceItemRepository(httpPipeline, contentSerializer);
        Packages = new ClientPackageHandler(httpPipeline, contentSerializer);
    }

    /// <summary>
    /// Defines handlers for property format container related operations.
    /// </summary>
    public IPropertyFormatRepository PropertyFormats { get; }

    /// <summary>
    /// Defines handlers for content-type related operations.
    /// </summary>
    public IContentTypeRepository ContentTypes { get; }

    /// <summary>
    /// Defines handlers for content-item related operations.
    /// </summary>
    public IContentRepository Content { get; }

    /// <summary>
    /// Defines handlers for property group related operations.
    /// </summary>
    public IPropertyGroupRepository PropertyGroups { get; }

    /// <summary>
    /// Defines handlers for workspace related operations.
    /// </summary>
    public IWorkspaceRepository Workspaces { get; }
    
    /// <summary>
    /// Defines handlers for workspace item related operations.
    /// </summary>
    public IWorkspaceItemRepository WorkspaceItems { get; }

    /// <summary>
    /// Defines operations options related to packages.
    /// </summary>
    public IPackageHandler Packages { get; }

    /// <summary>
    /// Releases any held resources.
    /// </summary>
    public void Dispose()
    {
        // The pipeline is disposed only when it implements IDisposable; otherwise nothing is
        // released. Repositories still hold the pipeline after this call.
        if (_httpPipeline is IDisposable disposable) disposable.Dispose();
    }
}
