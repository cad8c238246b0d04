namespace Dalnonix.Cms.Preview1;

/// <summary>
/// Defines which page of a list to return.
/// </summary>
public class ListOptions
{
    /// <summary>
    /// The zero-based index of the page, from 0 to 10000.
    /// </summary>
    public int PageIndex { get; set; }

    /// <summary>
    /// The number of items on a page, from 1 to 10000.
    /// </summary>
    public int PageSize { get; set; } = 100;
}
