namespace Velreza.Result;

/// <summary>
/// The outcome of an operation: a success, or a failure with its error.
/// </summary>
public sealed class Result
{
    private readonly string? _error;

    private Result(string? error)
    {
        _error = error;
    }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static Result Success() => new(null);

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    /// <param name="error">What went wrong.</param>
    public static Result Failure(string error)
    {
        ArgumentNullException.ThrowIfNull(error);

        return new(error);
    }

    /// <summary>
    /// Tells whether the operation succeeded.
    /// </summary>
    public bool IsSuccess() => _error == null;
}
