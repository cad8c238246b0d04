using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.DependencyInjection;

/// <summary>
/// Contains static methods for <see cref="IServiceCollection" /> to register Dalnonix CMS API client.
/// </summary>
public static partial class DalnonixCmsClientServiceCollectionExtensions
{
    /// <summary>
    /// Adds a client for the Dalnonix CMS content API to the specified <paramref name="services"/> with default
    /// client options and returns the <see cref="IHttpClientBuilder" /> which can be used to customize the underlying
    /// <see cref="HttpClient" />.
    /// </summary>
    /// <param name="services">The service collection.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IHttpClientBuilder AddDalnonixCmsContentClientPreview1(this IServiceCollection services)
    {
        // Passes a no-op configure callback, so the default client options stay as they are. The
        // returned builder can still be used to customize the HttpClient.
        return services.AddDalnonixCmsContentClientPreview1(_ => {});
    }
}
