/*
 * Each test builds a real host through StartAsync. The host configures the client from in-memory
 * settings, puts the fake handler behind every HttpClient and uses the MassTransit test harness as
 * its bus. The test then seeds files with AddFile and checks both the client's results and the
 * requests the handler recorded.
 */
using DrasaLix.Client.Abstractions;
using DrasaLix.Contracts.Files;
using MassTransit;
using MassTransit.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace DrasaLix.Client.Tests;

public class FileSaverClientTests : IAsyncLifetime
{
    /// <summary>
    /// Ends in /api, which is why the fake handler matches /api/internal/files/batch; it is a const
    /// so that InlineData can use it.
    /// </summary>
    private const string BaseUrl = "http://filesaver.test/api";

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own handler, seeded files
    /// and user id.
    /// </summary>
    private readonly FakeFileSaverHandler handler = new();
    private readonly Guid userId = Guid.NewGuid();
    private IHost? host;

    /// <summary>
    /// A missing base URL, a relative one and a zero timeout must each fail options validation
    /// while the host starts.
    /// </summary>
    [Theory]
    [InlineData(null, "00:00:05")]
    [InlineData("files/api", "00:00:05")]
    [InlineData(BaseUrl, "00:00:00")]
    public async Task HostStartFailsOnBadOptions(string? baseUrl, string timeout)
    {
        await Assert.ThrowsAsync<OptionsValidationException>(() => StartAsync(baseUrl, timeout));
    }

    [Fact]
    public async Task GetFilesDropsEmptyAndDuplicateIdsAndSplitsIntoBatches()
    {
        // The 1199 ids plus Guid.Empty, one unknown id and a repeat of ids[0] make 1202 inputs.
        // Dropping the empty id and the duplicate leaves 1200, which are split into batches of
        // 500, 500 and 200.
        var ids = Enumerable.Range(0, 1199).Select(_ => AddFile()).ToList();
        var omitted = Guid.NewGuid();

        var files = await (await StartAsync()).GetFilesAsync([Guid.Empty, omitted, .. ids, ids[0]]);

        Assert.Equal([500, 500, 200], handler.Requests.Select(request => request.FileIds.Count));
        Assert.All(handler.Requests, request => Assert.True(request.IncludeUrls));
        Assert.Equal(ids.Order(), files.Keys.Order());
    }

    [Fact]
    public async Task GetFilesOrEmptyGivesEmptyMapOnFailureOrTimeoutButNotOnCallerCancellation()
    {
        var id = AddFile();
        var client = await StartAsync(timeout: "00:00:00.5");
        Assert.NotEmpty(await client.GetFilesOrEmptyAsync([id]));

        handler.Fail = true;
        Assert.Empty(await client.GetFilesOrEmptyAsync([id]));

        handler.Stall = true;
        // Stall makes the handler wait forever, so only the client's half-second timeout ends this
        // call, and that must also give an empty map.
        Assert.Empty(await client.GetFilesOrEmptyAsync([id]));

        // This 50 ms token fires before the timeout, and the caller's own cancellation must
        // surface as an exception.
        using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(50));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => client.GetFilesOrEmptyAsync([id], cancellationToken: cancellation.Token));
    }

    [Fact]
    public async Task CheckCanAttachReportsFirstFailingFileInCallerOrder()
    {
        var png = AddFile();
        var large = AddFile(size: 101);
        // png is 100 bytes and passes MaxSizeBytes = 100, while large is 101 bytes and fails, so
        // the limit is inclusive.
        var rules = new FileAttachRules { AllowedContentTypes = ["image/*"], MaxSizeBytes = 100 };
        var client = await StartAsync();
        async Task<string?> Error(Guid id) => (await client.CheckCanAttachAsync([id], userId, rules)).Error;

        Assert.Null((await client.CheckCanAttachAsync([Guid.Empty], userId, rules)).Error);
        Assert.Empty(handler.Requests);
        Assert.Null(await Error(png));
        Assert.False(handler.Requests.Single().IncludeUrls);
        Assert.Equal("Файл не найден", await Error(Guid.NewGuid()));
        Assert.Equal("Файл f не загружен или уже используется", await Error(AddFile(status: StoredFileStatusDto.InUse)));
        Assert.Equal("Файл f загружен другим пользователем", await Error(AddFile(uploadedBy: Guid.NewGuid())));
        Assert.Equal("Тип файла f (application/pdf) здесь не поддерживается", await Error(AddFile("application/pdf")));

        // large fails on size and the PDF fails on type. The error names large because the first
        // failing file in caller order wins, yet Files still holds all three.
        var result = await client.CheckCanAttachAsync([png, large, AddFile("application/pdf")], userId, rules);
        Assert.Equal("Размер файла f превышает 100 байт", result.Error);
        Assert.Equal(3, result.Files.Count);
    }

    [Fact]
    public async Task PublishUsageChangesPublishesOneEventWithClaimedAndReleasedIds()
    {
        var (a, b, c) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var client = await StartAsync();

        // The same set in another order must publish nothing. The second call claims c, releases a
        // and keeps b, which gives the single expected event.
        await client.PublishUsageChangesAsync([a, b], [b, a]);
        await client.PublishUsageChangesAsync([a, b], [b, c]);

        var harness = host!.Services.GetRequiredService<ITestHarness>();
        Assert.True(await harness.Published.Any<FilesUsageChangedEvent>());
        var published = harness.Published.Select<FilesUsageChangedEvent>().Single().Context.Message;
        Assert.Equal([c], published.ClaimedFileIds);
        Assert.Equal([a], published.ReleasedFileIds);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        await (host?.StopAsync() ?? Task.CompletedTask);
        host?.Dispose();
    }

    private async Task<IFileSaverClient> StartAsync(string? baseUrl = BaseUrl, string timeout = "00:00:05")
    {
        var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["FileSaverClient:BaseUrl"] = baseUrl,
            ["FileSaverClient:Timeout"] = timeout,
        });
        builder.Services.AddFileSaverClient(builder.Configuration);
        builder.Services.ConfigureHttpClientDefaults(http => http.ConfigurePrimaryHttpMessageHandler(() => handler));
        builder.Services.AddMassTransitTestHarness();
        host = builder.Build();
        await host.StartAsync();
        return host.Services.CreateScope().ServiceProvider.GetRequiredService<IFileSaverClient>();
    }

    private Guid AddFile(
        string contentType = "image/png",
        long size = 100,
        StoredFileStatusDto status = StoredFileStatusDto.Uploaded,
        Guid? uploadedBy = null)
    {
        var id = Guid.NewGuid();
        // The defaults give a 100-byte png with status Uploaded, owned by this test's user, which
        // passes the rules used above.
        handler.Files[id] = new StoredFileDto
        {
            Id = id,
            OriginalName = "f",
            ContentType = contentType,
            Size = size,
            Status = status,
            UploadedBy = uploadedBy ?? userId,
        };
        return id;
    }
}
