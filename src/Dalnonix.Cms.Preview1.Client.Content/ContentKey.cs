namespace Dalnonix.Cms.Content;

internal static class ContentKey
{
    /// <summary>
    /// Gets whether the key is a content key: a non-empty Guid written as 32 hexadecimal characters.
    /// </summary>
    public static bool IsValid(string? key) => key is { Length: 32 } && Guid.TryParseExact(key, "N", out var value) && value != Guid.Empty;
}
