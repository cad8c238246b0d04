namespace Dalnonix.Cms.Preview1.Pipeline;

internal interface IHttpPipeline
{
    /// <summary>
    /// Sends the request to the service and returns its response; an unsuccessful response throws a <see cref="CmsException"/>.
    /// </summary>
    Task<HttpResponse> ProcessAsync(HttpRequest request, CancellationToken cancellationToken = default);
}
