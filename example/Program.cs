#:project ../src/Velreza.Outbox.csproj

using Velreza.Outbox;
using Velreza.Outbox.InMemory;

// Enqueues each command-line word as a message, commits, and prints what was committed.
var outbox = new InMemoryOutbox();
IOutbox port = outbox;

foreach (var word in args)
    await port.EnqueueAsync(word);

var result = await port.CommitAsync();
Console.WriteLine(result.IsSuccess() ? "Commit succeeded" : "Commit failed");

foreach (var message in outbox.CommittedMessages)
    Console.WriteLine(message);
