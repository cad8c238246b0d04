/*
 * Parses three media type header values once into static fields: JSON with a schema=true
 * parameter, the manifest JSON type, and a zip data type.
 */
using System.Net.Http.Headers;

namespace Dalnonix.Cms.Content;

internal static class MediaTypes
{
    public static readonly MediaTypeHeaderValue JsonWithSchemaMediaType = MediaTypeHeaderValue.Parse("application/json; schema=true");

    public static readonly MediaTypeHeaderValue ManifestMediaType = MediaTypeHeaderValue.Parse("application/vnd.dalnonix.cms.manifest+json");

    public static readonly MediaTypeHeaderValue EpiserverDataMediaType = MediaTypeHeaderValue.Parse("application/vnd.episerver.episerverdata+zip");
}
