using System.Net.Http.Headers;

namespace Dalnonix.Cms.Preview1.Pipeline;

internal sealed class HttpRequest
{
    public HttpRequest(HttpRequestMessage message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
    }

    public HttpRequest(string path) : this(new HttpRequestMessage(HttpMethod.Get, path))
    {
    }

    public HttpRequestMessage Message { get; }

    public string? ClientName { get; init; }

    /// <summary>
    /// Whether a 404 response is returned to the caller instead of thrown.
    /// </summary>
    public bool AllowNotFound { get; set; }

    /// <summary>
    /// The media type to accept; JSON when not set.
    /// </summary>
    public MediaTypeHeaderValue? MediaType { get; private set; }

    public HttpRequest WithMethod(HttpMethod method)
    {
        Message.Method = method;
        return this;
    }

    public HttpRequest WithAllowNotFound()
    {
        AllowNotFound = true;
        return this;
    }

    public HttpRequest WithMediaType(MediaTypeHeaderValue mediaType)
    {
        MediaType = mediaType;
        return this;
    }
}
