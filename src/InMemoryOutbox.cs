using System.Collections.Immutable;

namespace Velreza.Outbox.InMemory;

using Velreza.Result;

/// <summary>
/// In-memory outbox for testing and development.
/// Messages are stored in memory and discarded when the process ends.
/// </summary>
public sealed class InMemoryOutbox : IOutbox
{
    private ImmutableArray<object> _committedMessages = ImmutableArray<object>.Empty;
    private readonly List<object> _pending = [];
    private readonly Func<Task<Result>>? _commitBehavior;
    private readonly Lock _sync = new();

    /// <summary>
    /// Creates a new in-memory outbox with default behavior (all operations succeed).
    /// </summary>
    public InMemoryOutbox()
    {
        _commitBehavior = null;
    }

    /// <summary>
    /// Creates a new in-memory outbox with specific commit behavior.
    /// </summary>
    /// <param name="commitResultToReturn">The result to return from CommitAsync.</param>
    public InMemoryOutbox(Result commitResultToReturn)
    {
        // The same result instance is returned on every commit.
        _commitBehavior = () => Task.FromResult(commitResultToReturn);
    }

    /// <summary>
    /// Creates a new in-memory outbox with custom commit behavior.
    /// </summary>
    /// <param name="commitBehavior">A function that determines the result of CommitAsync.</param>
    public InMemoryOutbox(Func<Task<Result>> commitBehavior)
    {
        ArgumentNullException.ThrowIfNull(commitBehavior);

        _commitBehavior = commitBehavior;
    }

    /// <summary>
    /// Gets all messages that have been successfully committed.
    /// Useful for testing to verify what was sent.
    /// </summary>
    public ImmutableArray<object> CommittedMessages
    {
        get
        {
            // The lock makes a concurrent commit's reference swap visible. The immutable array can
            // be read after release without copying.
            using var scope = _sync.EnterScope();

            return _committedMessages;
        }
    }

    /// <inheritdoc />
    public Task<Result> EnqueueAsync(
        object message,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);

        // Cancellation is checked before adding, so a cancelled call never queues the message.
        cancellationToken.ThrowIfCancellationRequested();

        using (_sync.EnterScope())
        {
            _pending.Add(message);
        }

        return Task.FromResult(Result.Success());
    }

    /// <inheritdoc />
    public async Task<Result> CommitAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The behavior is awaited outside the lock, so messages enqueued while it runs are part of
        // this batch.
        var commitResult = _commitBehavior == null
            ? Result.Success()
            : await _commitBehavior().ConfigureAwait(false);

        // A failed result returns before the lock, so pending messages stay queued and a later
        // commit can include them.
        if (!commitResult.IsSuccess())
            return commitResult;

        using (_sync.EnterScope())
        {
            // The batch is appended to the earlier ones, so an empty pending list leaves them as
            // they are.
            _committedMessages = _committedMessages.AddRange(_pending);

            _pending.Clear();
        }

        return commitResult;
    }
}
