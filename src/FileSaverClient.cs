/*
 * Looks up FileSaver metadata and publishes file usage changes for code that attaches files. Every
 * entry point first normalizes IDs by dropping Guid.Empty and duplicates. Lookups go through
 * FileSaverHttpApi: one variant lets errors through, the other degrades to an empty map. The
 * attach check fetches metadata without URLs and validates it, and usage changes go out as one
 * MassTransit event built from set differences.
 */
using DrasaLix.Client.Abstractions;
using DrasaLix.Contracts.Files;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace DrasaLix.Client;

internal class FileSaverClient(
    FileSaverHttpApi api,
    IPublishEndpoint publishEndpoint,
    ILogger<FileSaverClient> logger) : IFileSaverClient
{
    public Task<IReadOnlyDictionary<Guid, StoredFileDto>> GetFilesAsync(
        IEnumerable<Guid> fileIds,
        bool includeUrls = true,
        CancellationToken cancellationToken = default) =>
        api.GetFilesAsync(Normalize(fileIds), includeUrls, cancellationToken);

    /// <summary>
    /// Returns an empty map on HTTP failures, including non-success status codes, so the caller's
    /// response can still be built without file links; other exceptions propagate.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, StoredFileDto>> GetFilesOrEmptyAsync(
        IEnumerable<Guid> fileIds,
        bool includeUrls = true,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await GetFilesAsync(fileIds, includeUrls, cancellationToken);
        }
        catch (HttpRequestException exception)
        {
            logger.LogWarning(exception, "FileSaver недоступен, ответ будет без ссылок на файлы");
        }
        catch (TaskCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter tells an HttpClient timeout apart from the caller's own cancellation,
            // which propagates instead of being swallowed.
            logger.LogWarning(exception, "FileSaver не ответил вовремя, ответ будет без ссылок на файлы");
        }

        return new Dictionary<Guid, StoredFileDto>();
    }

    public async Task<FileAttachCheckResult> CheckCanAttachAsync(
        IEnumerable<Guid> fileIds,
        Guid currentUserId,
        FileAttachRules? rules = null,
        CancellationToken cancellationToken = default)
    {
        var ids = Normalize(fileIds);
        // An empty or all-empty ID list passes without any HTTP call.
        if (ids.Count == 0)
        {
            return new FileAttachCheckResult(null, new Dictionary<Guid, StoredFileDto>());
        }

        var files = await api.GetFilesAsync(ids, includeUrls: false, cancellationToken);

        // IDs are checked in normalized order, so the first failing ID decides the error, and the
        // fetched map is returned either way. An ID missing from the response fails as not found.
        foreach (var id in ids)
        {
            var error = Validate(files.GetValueOrDefault(id), currentUserId, rules);
            if (error is null)
            {
                continue;
            }

            logger.LogWarning(
                "Файл {FileId} нельзя прикрепить для пользователя {UserId}: {Error}",
                id, currentUserId, error);

            return new FileAttachCheckResult(error, files);
        }

        return new FileAttachCheckResult(null, files);
    }

    public async Task PublishUsageChangesAsync(
        IEnumerable<Guid> currentFileIds,
        IEnumerable<Guid> newFileIds,
        CancellationToken cancellationToken = default)
    {
        var current = Normalize(currentFileIds).ToHashSet();
        var updated = Normalize(newFileIds).ToHashSet();

        // Example: current {A, B} and new {B, C} give claimed [C] and released [A]; identical sets
        // publish nothing.
        var claimed = updated.Except(current).ToList();
        var released = current.Except(updated).ToList();

        if (claimed.Count == 0 && released.Count == 0)
        {
            return;
        }

        await publishEndpoint.Publish(
            new FilesUsageChangedEvent
            {
                ClaimedFileIds = claimed,
                ReleasedFileIds = released,
                OccurredAt = DateTime.UtcNow,
            },
            cancellationToken);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: existence, Uploaded status,
    /// uploader, content type, then size.
    /// </summary>
    private static string? Validate(StoredFileDto? file, Guid currentUserId, FileAttachRules? rules)
    {
        if (file is null)
        {
            return "Файл не найден";
        }

        if (file.Status != StoredFileStatusDto.Uploaded)
        {
            return $"Файл {file.OriginalName} не загружен или уже используется";
        }

        if (file.UploadedBy != currentUserId)
        {
            return $"Файл {file.OriginalName} загружен другим пользователем";
        }

        // A null type list skips this check, but an empty list rejects every type because Any
        // finds no match.
        if (rules?.AllowedContentTypes is { } allowedTypes &&
            !allowedTypes.Any(type => MatchesContentType(type, file.ContentType)))
        {
            return $"Тип файла {file.OriginalName} ({file.ContentType}) здесь не поддерживается";
        }

        // A size exactly equal to the limit passes.
        if (rules?.MaxSizeBytes is { } maxSize && file.Size > maxSize)
        {
            return $"Размер файла {file.OriginalName} превышает {maxSize} байт";
        }

        return null;
    }

    private static bool MatchesContentType(string allowed, string contentType)
    {
        if (allowed.EndsWith("/*", StringComparison.Ordinal))
        {
            return contentType.StartsWith(allowed[..^1], StringComparison.OrdinalIgnoreCase);
        }

        return string.Equals(allowed, contentType, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Distinct keeps first occurrences in their order.
    /// </summary>
    private static List<Guid> Normalize(IEnumerable<Guid> fileIds) =>
        fileIds.Where(x => x != Guid.Empty).Distinct().ToList();
}
