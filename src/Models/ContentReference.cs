using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models;

/// <summary>
/// Identifies a content item, and optionally one of its versions or locales.
/// </summary>
public sealed class ContentReference
{
    /// <summary>
    /// The key of the content item.
    /// </summary>
    [Required]
    public string Key { get; set; } = "";

    /// <summary>
    /// The version of the content item, or empty for none.
    /// </summary>
    public string Version { get; set; } = "";

    /// <summary>
    /// The locale of the content item, or empty for none.
    /// </summary>
    public string Locale { get; set; } = "";

    /// <summary>
    /// Gets whether the reference has no key.
    /// </summary>
    public bool IsEmpty() => string.IsNullOrEmpty(Key);

    /// <summary>
    /// Gets whether the reference names a version.
    /// </summary>
    public bool HasVersion() => !string.IsNullOrEmpty(Version);

    /// <summary>
    /// Gets whether the reference names a locale.
    /// </summary>
    public bool HasLocale() => !string.IsNullOrEmpty(Locale);
}
