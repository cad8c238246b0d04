/*
 * Converts a last-modified timestamp to and from an ETag whose value is the UTC tick count in
 * lowercase hexadecimal, wrapped in double quotes.
 */
using System.Globalization;

namespace Dalnonix.Cms.Headers;

internal static class EntityTagUtility
{
    public static string? ToEntityTag(DateTimeOffset lastModified)
    {
        // MinValue means there is no timestamp, so no tag is produced.
        if (lastModified == DateTimeOffset.MinValue)
        {
            return null;
        }

        var ticks = lastModified.UtcTicks.ToString("x", CultureInfo.InvariantCulture);
        return ToQuotedTag(ticks);
    }

    public static bool TryParse(string etag, out DateTimeOffset lastModified)
    {
        if (Int64.TryParse(ToUnquotedString(etag), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var ticks))
        {
            // The result has a zero offset, so only the instant is recovered and not the original
            // offset. For example, "ff" yields 255 ticks in UTC.
            lastModified = new DateTimeOffset(ticks, TimeSpan.Zero);
            return true;
        }

        lastModified = default;
        return false;
    }

    /// <summary>
    /// Removes surrounding quote characters from the <c>ETag</c> value.
    /// </summary>
    public static string ToUnquotedString(string etag)
    {
        return etag.Trim('"');
    }

    /// <summary>
    /// Surrounds the raw tag value with quote characters.
    /// </summary>
    public static string ToQuotedTag(string rawTag)
    {
        return "\"" + rawTag + "\"";
    }
    
}
