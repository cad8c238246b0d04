using Dalnonix.Cms.Preview1.Content;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.DependencyInjection;

public static partial class DalnonixCmsClientServiceCollectionExtensions
{
    /// <summary>
    /// Adds a client for the Dalnonix CMS content API to the specified <paramref name="services"/> with the configured
    /// client options and returns the <see cref="IHttpClientBuilder" /> which can be used to customize the underlying
    /// <see cref="HttpClient" />.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureOptions">Configures the client options.</param>
    public static IHttpClientBuilder AddDalnonixCmsContentClientPreview1(this IServiceCollection services, Action<CmsClientOptions> configureOptions)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configureOptions);

        var options = new CmsClientOptions();
        configureOptions(options);
        return services.AddHttpClient<ContentClient, ContentClient>((httpClient, _) => new ContentClient(httpClient, options));
    }
}
