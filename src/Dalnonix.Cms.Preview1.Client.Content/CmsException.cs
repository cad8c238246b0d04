namespace Dalnonix.Cms;

/// <summary>
/// The exception thrown when the CMS service or the client reports an error.
/// </summary>
public class CmsException : Exception
{
    /// <summary>
    /// Instantiates a new <see cref="CmsException"/> with the provided message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public CmsException(string message) : base(message)
    {
    }
}

/// <summary>
/// The exception thrown when a model, an argument or a request is not valid.
/// </summary>
public class InvalidModelException : CmsException
{
    /// <summary>
    /// Instantiates a new <see cref="InvalidModelException"/> with the provided message and the member it concerns.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="memberName">The name of the member that is not valid (optional).</param>
    public InvalidModelException(string message, string? memberName = null) : base(message)
    {
        if (memberName is not null)
        {
            Errors.Append(memberName, message);
        }
    }

    /// <summary>
    /// The model that was not valid, if known.
    /// </summary>
    public object? Model { get; set; }

    /// <summary>
    /// The errors by member name.
    /// </summary>
    public ModelErrorDictionary Errors { get; set; } = new();
}

/// <summary>
/// The exception thrown when a requested resource cannot be found.
/// </summary>
public class ResourceNotFoundException : CmsException
{
    /// <summary>
    /// Instantiates a new <see cref="ResourceNotFoundException"/> with the provided message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ResourceNotFoundException(string message) : base(message)
    {
    }
}
