namespace Dalnonix.Cms;

/// <summary>
/// The error messages of a model, by member name.
/// </summary>
public sealed class ModelErrorDictionary : Dictionary<string, string[]>
{
    /// <summary>
    /// Adds an error message to the messages of the given member.
    /// </summary>
    /// <param name="memberName">The name of the member.</param>
    /// <param name="errorMessage">The error message.</param>
    public void Append(string memberName, string errorMessage)
    {
        this[memberName] = TryGetValue(memberName, out var messages) ? [.. messages, errorMessage] : [errorMessage];
    }
}
