/*
 * Looks up stored files by id, checks whether a user may attach them under FileAttachRules, and
 * publishes which file ids a change claims or releases. The tests expect GetFilesOrEmptyAsync to
 * return an empty map on service failure or timeout.
 */
using DrasaLix.Contracts.Files;

namespace DrasaLix.Client.Abstractions;

public interface IFileSaverClient
{
    Task<IReadOnlyDictionary<Guid, StoredFileDto>> GetFilesAsync(
        IEnumerable<Guid> fileIds,
        bool includeUrls = true,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyDictionary<Guid, StoredFileDto>> GetFilesOrEmptyAsync(
        IEnumerable<Guid> fileIds,
        bool includeUrls = true,
        CancellationToken cancellationToken = default);

    Task<FileAttachCheckResult> CheckCanAttachAsync(
        IEnumerable<Guid> fileIds,
        Guid currentUserId,
        FileAttachRules? rules = null,
        CancellationToken cancellationToken = default);

    Task PublishUsageChangesAsync(
        IEnumerable<Guid> currentFileIds,
        IEnumerable<Guid> newFileIds,
        CancellationToken cancellationToken = default);
}
