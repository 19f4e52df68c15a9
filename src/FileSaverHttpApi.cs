/*
 * Fetches stored-file metadata by POSTing batches of IDs and merging the returned JSON arrays into
 * one map keyed by file ID.
 */
using DrasaLix.Contracts.Files;
using System.Net.Http.Json;

namespace DrasaLix.Client;

internal class FileSaverHttpApi(HttpClient httpClient)
{
    private const int MaxBatchSize = 500;

    public async Task<IReadOnlyDictionary<Guid, StoredFileDto>> GetFilesAsync(
        IReadOnlyCollection<Guid> fileIds,
        bool includeUrls,
        CancellationToken cancellationToken)
    {
        var result = new Dictionary<Guid, StoredFileDto>(fileIds.Count);

        // 1200 IDs take three calls of 500, 500 and 200. A non-success status throws
        // HttpRequestException before the body is read.
        foreach (var chunk in fileIds.Chunk(MaxBatchSize))
        {
            using var response = await httpClient.PostAsJsonAsync(
                "internal/files/batch",
                new GetFilesRequest([.. chunk], includeUrls),
                cancellationToken);
            response.EnsureSuccessStatusCode();

            // A null body counts as empty, and IDs the server omits are simply absent from the
            // map.
            var files = await response.Content.ReadFromJsonAsync<List<StoredFileDto>>(cancellationToken) ?? [];
            foreach (var file in files)
            {
                result[file.Id] = file;
            }
        }

        return result;
    }
}
