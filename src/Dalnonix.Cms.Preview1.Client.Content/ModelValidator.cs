/*
 * Validates an object graph against data annotations and reports each failure under a path showing
 * where it occurred. Validate wraps TryValidate and turns a failure into an InvalidModelException
 * whose errors are keyed by member path. The recursive walk validates an object's own members,
 * then descends into readable reference-type properties, dictionary values and collection items.
 * One visited set is shared across the walk, so each object is validated once and cycles end.
 * Errors from below are copied upward with their member names prefixed by the property name, a key
 * or an index.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms;

internal sealed class ModelValidator
{
    /// <summary>
    /// Used as the exception message when validation produced more than one result.
    /// </summary>
    internal const string GenericExceptionMessage = "The provided model contained multiple issues.";

    /// <summary>
    /// Leaf types that are never descended into. The set is checked against both declared property
    /// types and runtime values, so a string is not walked as a collection.
    /// </summary>
    private static readonly HashSet<Type> NonRecursiveTypes =
    [
        typeof(string),
        typeof(Type),
        typeof(Uri),
        typeof(System.Text.Json.JsonElement),
        typeof(ContentPropertyDictionary),
    ];
    
    /// <summary>
    /// nameOfParameter becomes the first segment of each error key. For example, "request" with
    /// member "Title" gives "request.Title".
    /// </summary>
    public static void Validate(object model, IServiceProvider? serviceProvider = null, string nameOfParameter = "")
    {
        if (!TryValidate(model, out var results, serviceProvider))
        {
            throw new InvalidModelException(
                // Some backend frameworks does not handle multiple root errors well, so if there is only 1 root error, use that in the generic message.
                results.Count == 1 ? results[0].ErrorMessage! : GenericExceptionMessage
            )
            {
                Model = model,
                Errors = ToErrors(results, nameOfParameter)
            };
        }
    }

    public static bool TryValidate(object model, out List<ValidationResult> results, IServiceProvider? serviceProvider = null)
    {
        results = [];
        return TryValidateRecursive(model, results, [], serviceProvider);
    }

    private static bool TryValidateRecursive(object model, List<ValidationResult> results, HashSet<object> visited, IServiceProvider? serviceProvider)
    {
        // Detect circular references
        if (visited.Contains(model))
        {
            // An object already seen, whether through a cycle or a shared reference, adds no
            // results here and counts as valid. Its errors were recorded under the path of its
            // first visit.
            return true;
        }

        visited.Add(model);

        // The object's own attributes are checked first and nested failures are appended
        // afterwards, so a parent's results come before its children's.
        var isValid = TryValidateProperties(model, results, serviceProvider);

        foreach (var property in model.GetType().GetProperties().Where(prop => prop.CanRead && prop.GetIndexParameters().Length == 0))
        {
            // Checking the declared type first avoids reading the property at all for value types
            // and listed types.
            if (NonRecursiveTypes.Contains(property.PropertyType) || property.PropertyType.IsValueType)
            {
                continue; // Don't validate recursively on non-POCOs, collections or nulls.
            }

            var value = GetPropertyValue(model, property.Name);
            if (value == null || NonRecursiveTypes.Contains(value.GetType()))
            {
                continue; // Don't validate recursively on non-POCOs, collections or nulls.
            }

            // If dictionary, iterate entries
            if (value is IDictionary dictionary)
            {
                // The dictionary case comes before the IEnumerable case because a dictionary is
                // also enumerable. Only values are validated, and keys appear only in the path.
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (entry.Value == null || NonRecursiveTypes.Contains(entry.Value.GetType()))
                    {
                        continue; // Don't validate recursively on non-POCOs, collections or nulls.
                    }

                    // Each entry gets a fresh list so its results can be re-prefixed before
                    // joining the parent's list. Prefixes compound, as in
                    // "Attributes[color].Name".
                    var subResults = new List<ValidationResult>();
                    if (!TryValidateRecursive(entry.Value, subResults, visited, serviceProvider))
                    {
                        // Name the nested property as “<Property>[<Key>]”
                        var prefix = $"{property.Name}[{entry.Key}].";
                        isValid = false;
                        foreach (var result in subResults)
                        {
                            results.Add(new ValidationResult(
                                result.ErrorMessage,
                                result.MemberNames.Select(x => prefix + x)
                            ));
                        }
                    }
                }
                continue;
            }

            // If collection, iterate indices
            if (value is IEnumerable enumerable)
            {
                var index = 0;
                foreach (var item in enumerable)
                {
                    if (item == null || NonRecursiveTypes.Contains(item.GetType()))
                    {
                        // The index still advances on skipped items so paths match positions. With
                        // [null, bad], the bad item is reported as Items[1].
                        index++;
                        continue; // Don't validate recursively on non-POCOs, collections or nulls.
                    }

                    var subResults = new List<ValidationResult>();
                    if (!TryValidateRecursive(item, subResults, visited, serviceProvider))
                    {
                        var prefix = $"{property.Name}[{index}].";
                        isValid = false;
                        foreach (var result in subResults)
                        {
                            results.Add(new ValidationResult(
                                result.ErrorMessage,
                                result.MemberNames.Select(x => prefix + x)));
                        }
                    }
                    index++;
                }
                continue;
            }

            // Any other reference value is treated as a nested object, and its member names are
            // prefixed with "Property.".
            var objectResults = new List<ValidationResult>();
            if (!TryValidateRecursive(value, objectResults, visited, serviceProvider))
            {
                isValid = false;
                foreach (var result in objectResults)
                {
                    results.Add(new ValidationResult(
                        result.ErrorMessage,
                        result.MemberNames.Select(x => property.Name + "." + x)));
                }
            }
        }

        return isValid;
    }

    private static bool TryValidateProperties(object obj, List<ValidationResult> results, IServiceProvider? serviceProvider)
    {
        return Validator.TryValidateObject(obj, new ValidationContext(obj, serviceProvider, null), results, validateAllProperties: true);
    }

    private static object? GetPropertyValue(object obj, string propertyName)
    {
        return GetProperty(obj.GetType(), propertyName)?.GetValue(obj);
    }

    private static PropertyInfo? GetProperty(Type type, string name)
    {
        // Searches the runtime type before its base types, using DeclaredOnly. A property
        // redeclared in a derived type therefore resolves to the most derived one instead of
        // matching several.
        while (type != null)
        {
            var result = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (result != null)
            {
                return result;
            }

            type = type.BaseType!;
        }

        return null;
    }

    private static ModelErrorDictionary ToErrors(IEnumerable<ValidationResult> results, string memberPrefix = "")
    {
        var errors = new ModelErrorDictionary();
        // The dot is added only if missing, so "request" and "request." both give keys like
        // "request.Title".
        if (memberPrefix.Length > 0 && !memberPrefix.EndsWith('.'))
        {
            memberPrefix += ".";
        }

        foreach (var result in results)
        {
            if (result.ErrorMessage == null)
            {
                continue;
            }

            if (!result.MemberNames.Any())
            {
                // Object-level errors with no member names are filed under the prefix itself.
                // Without a prefix they have no key and are left out.
                if (memberPrefix.Length > 0)
                {
                    errors.Append(memberPrefix.TrimEnd('.'), result.ErrorMessage);
                }
                continue;
            }

            foreach (var memberName in result.MemberNames.Select(m => memberPrefix + m))
            {
                errors.Append(memberName, result.ErrorMessage);
            }
        }

        return errors;
    }
}
