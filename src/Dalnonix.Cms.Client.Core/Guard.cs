/*
 * Argument checks that throw standard argument exceptions for paging bounds, dictionaries holding
 * null values, and negative or non-positive integers. Each takes the caller's argument expression
 * as the parameter name, so messages name the caller's own expression.
 */
using System.Runtime.CompilerServices;
using Dalnonix.Cms.Preview1;

namespace Dalnonix.Cms.Problems;

internal static class Guard
{
    /// <summary>
    /// As an extension method it can be called as options.VerifyListOptions(), and paramName then
    /// receives the text of the receiver expression.
    /// </summary>
    public static void VerifyListOptions(this ListOptions options, [CallerArgumentExpression(nameof(options))] string? paramName = null)
    {
        ArgumentNullException.ThrowIfNull(options, paramName);
        int pageIndex = options.PageIndex;
        // Both bounds are inclusive: 0 and 10000 pass, while -1 and 10001 throw.
        if (pageIndex < 0 || pageIndex > 10000)
        {
            throw new ArgumentOutOfRangeException(paramName, $"The field {nameof(ListOptions.PageIndex)} must be between 0 and 10000.");
        }
        int pageSize = options.PageSize;
        if (pageSize < 1 || pageSize > 10000)
        {
            throw new ArgumentOutOfRangeException(paramName, $"The field {nameof(ListOptions.PageSize)} must be between 1 and 10000.");
        }
    }

    public static void ThrowIfNullValues<TKey, TValue>(IDictionary<TKey, TValue> dictionary, [CallerArgumentExpression(nameof(dictionary))] string? paramName = null)
    {
        ArgumentNullException.ThrowIfNull(dictionary, paramName);
        // Only the first entry whose value is null is reported.
        string? key = dictionary.FirstOrDefault(x => x.Value == null).Key as string;
        if (key != null)
        {
            throw new ArgumentException("The dictionary has an entry with key '" + key + "' that has a value that is null.", paramName);
        }
    }

    /// <summary>
    /// valueName captures the same expression as paramName unless the caller passes its own text
    /// for the message.
    /// </summary>
    public static void ThrowIfNegative(int argument, [CallerArgumentExpression(nameof (argument))] string? paramName = null, [CallerArgumentExpression(nameof (argument))] string? valueName = null)
    {
        if (argument < 0)
        {
            throw new ArgumentOutOfRangeException(paramName, (valueName ?? paramName) + " cannot be a negative value.");
        }
    }

    public static void ThrowIfZeroOrNegative(int argument, [CallerArgumentExpression(nameof (argument))] string? paramName = null, [CallerArgumentExpression(nameof (argument))] string? valueName = null)
    {
        // Unlike ThrowIfNegative, zero is rejected here, so the accepted range starts at 1.
        if (argument < 1)
        {
            throw new ArgumentOutOfRangeException(paramName, (valueName ?? paramName) + " must be a positive value.");
        }
    }
}
