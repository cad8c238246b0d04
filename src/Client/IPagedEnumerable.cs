namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// One page of a list returned by the service.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public interface IPagedEnumerable<out T> : IEnumerable<T>
{
}
