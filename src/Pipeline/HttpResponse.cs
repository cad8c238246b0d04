/*
 * Wraps an HttpResponseMessage with status checks. EnsureSuccessStatusCode throws a CmsException
 * with the numeric code and reason phrase, such as "status code 500 (Internal Server Error)", for
 * any non-2xx status.
 */
using System.Net;

namespace Dalnonix.Cms.Preview1.Pipeline;

internal sealed class HttpResponse(HttpResponseMessage message)
{
    public HttpResponseMessage Message { get; } = message;

    public bool IsNotFound() => HasStatusCode(HttpStatusCode.NotFound);

    public bool IsSuccessStatusCode() => Message.IsSuccessStatusCode;

    public bool HasStatusCode(HttpStatusCode statusCode) => Message.StatusCode == statusCode;

    public void EnsureSuccessStatusCode()
    {
        if (!IsSuccessStatusCode())
        {
            throw new CmsException($"The service responded with status code {(int)Message.StatusCode} ({Message.ReasonPhrase}).");
        }
    }
}
