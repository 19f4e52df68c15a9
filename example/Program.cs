// Usage: dotnet run --project example -- <user id> <file id>...
using DrasaLix.Client;
using DrasaLix.Client.Abstractions;
using DrasaLix.Example;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddFileSaverClient(builder.Configuration);
builder.Services.AddMassTransit(bus =>
{
    bus.AddConsumer<FilesUsageChangedConsumer>();
    // ConfigureEndpoints gives each registered consumer, here FilesUsageChangedConsumer, a receive
    // endpoint on this in-process in-memory bus.
    bus.UsingInMemory((context, transport) => transport.ConfigureEndpoints(context));
});

using var host = builder.Build();
await host.StartAsync();

// Arguments that are not GUIDs become Guid.Empty and are dropped, which shifts the rest: for "x u
// f", u is taken as the user id and f as the only file.
var ids = args.Select(arg => Guid.TryParse(arg, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToList();
if (ids.Count == 0)
{
    Console.WriteLine("Укажите id пользователя и id файлов");
}
else
{
    using var scope = host.Services.CreateScope();
    var client = scope.ServiceProvider.GetRequiredService<IFileSaverClient>();
    // All ids after the user id; with a single argument this list is empty.
    var fileIds = ids[1..];

    foreach (var file in (await client.GetFilesOrEmptyAsync(fileIds)).Values)
    {
        Console.WriteLine($"{file.Id} {file.OriginalName} {file.ContentType} {file.Size} {file.Status} {file.Url}");
    }

    var rules = new FileAttachRules { AllowedContentTypes = ["image/*", "application/pdf"], MaxSizeBytes = 1024 * 1024 };
    var check = await client.CheckCanAttachAsync(fileIds, ids[0], rules);
    Console.WriteLine(check.Error ?? "Все файлы можно прикрепить");
    if (check.Error is null)
    {
        // With an empty current set, every id in fileIds counts as new.
        await client.PublishUsageChangesAsync([], fileIds);
    }
}

await host.StopAsync();
