/*
 * Tests the in-memory outbox, both through its IOutbox port and directly. The tests check that
 * committed batches pile up in order, and that a fixed result given to the constructor is returned
 * with nothing committed. They check that a failing commit delegate leaves messages queued, and
 * that nulls and cancelled tokens are rejected. Each test builds its own outbox, so no state is
 * shared between them.
 */
using Xunit;

namespace Velreza.Outbox.Tests;

using Velreza.Outbox.InMemory;
using Velreza.Result;

public class InMemoryOutboxTests
{
    [Fact]
    public async Task Commit_KeepsEveryBatchInOrder()
    {
        var outbox = new InMemoryOutbox();
        IOutbox port = outbox;

        await port.EnqueueAsync("a");
        await port.EnqueueAsync("b");
        Assert.True((await port.CommitAsync()).IsSuccess());
        Assert.Equal<object>(["a", "b"], outbox.CommittedMessages);

        await port.EnqueueAsync("c");
        await port.CommitAsync();
        // Nothing is queued for this second commit, so the expected list stays the same.
        await port.CommitAsync();
        Assert.Equal<object>(["a", "b", "c"], outbox.CommittedMessages);
    }

    [Fact]
    public async Task Commit_WithFixedResult_ReturnsItAndCommitsNothing()
    {
        var failure = Result.Failure("down");
        var outbox = new InMemoryOutbox(failure);

        await outbox.EnqueueAsync("a");
        // Assert.Same checks reference identity, so each commit must hand back the very instance
        // passed in.
        Assert.Same(failure, await outbox.CommitAsync());
        Assert.Same(failure, await outbox.CommitAsync());
        Assert.Empty(outbox.CommittedMessages);
    }

    [Fact]
    public async Task Commit_WithCustomBehavior_KeepsMessagesPendingAfterFailure()
    {
        var calls = 0;
        // The delegate fails only on its first call, when calls becomes 1, so "a" should stay
        // queued until the second commit succeeds.
        var outbox = new InMemoryOutbox(() => Task.FromResult(++calls == 1 ? Result.Failure("busy") : Result.Success()));

        await outbox.EnqueueAsync("a");
        Assert.False((await outbox.CommitAsync()).IsSuccess());
        Assert.Empty(outbox.CommittedMessages);
        Assert.True((await outbox.CommitAsync()).IsSuccess());
        Assert.Equal<object>(["a"], outbox.CommittedMessages);
    }

    [Fact]
    public async Task Checks_RejectNullsAndCancelledTokens()
    {
        var outbox = new InMemoryOutbox();
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();

        Assert.Throws<ArgumentNullException>(() => new InMemoryOutbox((Func<Task<Result>>)null!));
        Assert.Throws<ArgumentNullException>(() => Result.Failure(null!));
        await Assert.ThrowsAsync<ArgumentNullException>(() => outbox.EnqueueAsync(null!));
        await Assert.ThrowsAsync<OperationCanceledException>(() => outbox.EnqueueAsync("a", cancelled.Token));

        await outbox.EnqueueAsync("b");
        // The cancelled commit should throw before anything is committed, leaving "b" queued for
        // the next commit without a token.
        await Assert.ThrowsAsync<OperationCanceledException>(() => outbox.CommitAsync(cancelled.Token));
        Assert.Empty(outbox.CommittedMessages);

        await outbox.CommitAsync();
        Assert.Equal<object>(["b"], outbox.CommittedMessages);
    }
}
