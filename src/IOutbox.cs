namespace Velreza.Outbox;

using Velreza.Result;

/// <summary>
/// An outbox that queues messages and hands them on as one batch on commit.
/// </summary>
public interface IOutbox
{
    /// <summary>
    /// Queues a message for the next successful commit.
    /// </summary>
    /// <param name="message">The message to queue.</param>
    /// <param name="cancellationToken">A token to cancel the call.</param>
    Task<Result> EnqueueAsync(object message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Commits the queued messages as one batch.
    /// </summary>
    /// <param name="cancellationToken">A token to cancel the call.</param>
    Task<Result> CommitAsync(CancellationToken cancellationToken = default);
}
