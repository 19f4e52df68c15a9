/*
 * Batch endpoint body: the file ids and whether read links are wanted.
 */
namespace DrasaLix.Contracts.Files;

public record GetFilesRequest(IReadOnlyCollection<Guid> FileIds, bool IncludeUrls);
