/*
 * Tests plug it in as the primary handler, so every request the client makes arrives at SendAsync.
 * Each batch body is recorded before Stall or Fail take effect, so tests still see the attempt
 * when it times out or fails.
 */
using System.Net;
using System.Net.Http.Json;
using DrasaLix.Contracts.Files;

namespace DrasaLix.Client.Tests;

/// <summary>
/// Answers the batch endpoint from a dictionary of files, records each request, and can fail or stall.
/// </summary>
internal class FakeFileSaverHandler : HttpMessageHandler
{
    public Dictionary<Guid, StoredFileDto> Files { get; } = [];

    public List<GetFilesRequest> Requests { get; } = [];

    public bool Fail { get; set; }

    public bool Stall { get; set; }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        if (request.Method != HttpMethod.Post || request.RequestUri!.AbsolutePath != "/api/internal/files/batch")
        {
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        var body = (await request.Content!.ReadFromJsonAsync<GetFilesRequest>(cancellationToken))!;
        Requests.Add(body);
        if (Stall)
        {
            // Only cancellation ends this wait, and it does so by throwing
            // OperationCanceledException.
            await Task.Delay(Timeout.Infinite, cancellationToken);
        }

        if (Fail)
        {
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        // Ids absent from Files are left out, and the rest keep the request's order.
        return new HttpResponseMessage
        {
            Content = JsonContent.Create(body.FileIds.Where(Files.ContainsKey).Select(id => Files[id])),
        };
    }
}
