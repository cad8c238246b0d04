using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Encodings.Web;

namespace Dalnonix.Cms.Content;

/// <summary>
/// Builds a relative request URL from the base path, an optional id, named segments with optional
/// ids, an optional ":method" suffix and a query string. For example, "items/", id 5 and segment
/// "versions" give "items/5/versions".
/// </summary>
internal sealed class RequestPath
{
    private readonly string _path;
    private readonly List<(string Name, object? Id)> _segments = [];
    private readonly object? _id;
    private readonly string? _customMethod;
    private Dictionary<string, string>? _queryString;

    public RequestPath(string path, object? id = null, string? customMethod = null)
    {
        _path = path ?? throw new ArgumentNullException(nameof(path));
        _id = id;
        _customMethod = customMethod;
    }

    [MemberNotNull(nameof(_queryString))]
    private void EnsureQueryString()
    {
        // Keys are case-insensitive, so keys differing only in case overwrite each other and the
        // last write wins.
        _queryString ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public RequestPath WithQueryString(string key, string? value, string defaultValue = "")
    {
        ArgumentNullException.ThrowIfNull(key);
        // A value equal to the default, ignoring case, is omitted. With the default "", empty
        // strings are dropped.
        if (key.Length > 0 && value is not null && !value.Equals(defaultValue, StringComparison.OrdinalIgnoreCase))
        {
            EnsureQueryString();
            _queryString[key] = value;
        }

        return this;
    }

    public RequestPath WithQueryString<T>(string key, T value, T defaultValue = default!)
    {
        ArgumentNullException.ThrowIfNull(key);
        // A value equal to the default is omitted. With a null default, every non-null value is
        // written.
        if (key.Length > 0 && value is not null && (defaultValue is null || !defaultValue.Equals(value)))
        {
            EnsureQueryString();

            if (value is string stringValue)
            {
                _queryString[key] = stringValue;
            }
            // Will match HashSet<T>, List<T> and custom collections implementing IEnumerable<T>
            else if (TryGetEnumerable<T>(value, out var enumerated))
            {
                // An empty collection writes no key at all.
                if (enumerated.Count > 0)
                {
                    _queryString[key] = string.Join(',', enumerated);
                }
            }
            else
            {
                _queryString[key] = value?.ToString() ?? "";
            }
        }

        return this;
    }

    public RequestPath WithQueryString(object options)
    {
        ArgumentNullException.ThrowIfNull(options);
        foreach (var property in options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
        {
            // Value-type defaults come from a zero instance, so false, 0 and zero enums are left
            // out. Reference-type properties are written only when they are non-null.
            var defaultValue = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
            WithQueryString<object?>(property.Name, property.GetValue(options), defaultValue);
        }

        return this;
    }

    public RequestPath WithSegment(string name, object? id = null)
    {
        ArgumentNullException.ThrowIfNull(name);
        if (name.Length > 0)
        {
            _segments.Add((name, id));
        }

        return this;
    }

    public override string ToString()
    {
        var path = _path.TrimEnd('/');

        if (_id?.ToString() is {Length: > 0} idText)
        {
            path += $"/{UrlEncoder.Default.Encode(idText)}";
        }

        foreach ((string name, object? id) in _segments)
        {
            path += $"/{name.Trim('/')}"; 
            if (id?.ToString() is {Length: > 0} segmentId)
            {
                path += $"/{UrlEncoder.Default.Encode(segmentId)}";    
            }
        }

        if (!String.IsNullOrEmpty(_customMethod))
        {
            path += $":{_customMethod}";
        }

        // Lowercasing runs after the ids are encoded, so id text is lowercased too. Query values
        // are appended afterwards and keep their case.
        path = path.ToLowerInvariant(); // For URL consistency
        if (_queryString == null)
        {
            return path;
        }

        return Combine(path, _queryString);
    }

    private static string Combine(string path, IDictionary<string, string> queryString)
    {
        var stringBuilder = new System.Text.StringBuilder(path);
        var isFirst = true;
        foreach (var (queryKey, queryValue) in queryString)
        {
            stringBuilder.Append(isFirst ? '?' : '&');
            stringBuilder.Append(UrlEncoder.Default.Encode(queryKey.ToLowerInvariant()));
            stringBuilder.Append('=');
            // An empty value is still emitted as "key=".
            if (!string.IsNullOrEmpty(queryValue))
            {
                stringBuilder.Append(UrlEncoder.Default.Encode(queryValue));
            }

            isFirst = false;
        }

        return stringBuilder.ToString();
    }

    public static implicit operator string(RequestPath requestPath)
    {
        return requestPath.ToString();
    }

    internal static bool TryGetEnumerable<T>(object? value, [MaybeNullWhen(false)] out List<string> queryValues)
    {
        if (value is not System.Collections.IEnumerable enumerable)
        {
            queryValues = null;
            return false;
        }

        queryValues = [];
        foreach (var item in enumerable)
        {
            // Null items become empty strings. For example, [a, null] is joined as "a,".
            queryValues.Add(item?.ToString() ?? string.Empty);
        }

        return true;
    }
}
