/*
 * Prints the claimed and released file ids of each received FilesUsageChangedEvent as
 * comma-separated lists, and completes synchronously.
 */
using DrasaLix.Contracts.Files;
using MassTransit;

namespace DrasaLix.Example;

public class FilesUsageChangedConsumer : IConsumer<FilesUsageChangedEvent>
{
    public Task Consume(ConsumeContext<FilesUsageChangedEvent> context)
    {
        Console.WriteLine($"Заняты: [{string.Join(", ", context.Message.ClaimedFileIds)}]");
        Console.WriteLine($"Освобождены: [{string.Join(", ", context.Message.ReleasedFileIds)}]");
        return Task.CompletedTask;
    }
}
