/*
 * Message listing the file ids that one change newly claimed and released.
 */
namespace DrasaLix.Contracts.Files;

public record FilesUsageChangedEvent
{
    public IReadOnlyCollection<Guid> ClaimedFileIds { get; init; } = [];

    public IReadOnlyCollection<Guid> ReleasedFileIds { get; init; } = [];

    public DateTime OccurredAt { get; init; }
}
