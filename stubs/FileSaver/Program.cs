// Stand-in for the FileSaver service, which cannot be had here. It serves only the endpoint the client
// calls, POST /internal/files/batch, from a JSON data file: the "DataFile" setting, files.json by default.
using System.Text.Json;
using DrasaLix.Contracts.Files;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "files.json");
var files = JsonSerializer.Deserialize<List<StoredFileDto>>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)!
    .ToDictionary(file => file.Id);

// Ids it does not hold are left out; the read link points at the stand-in's own address.
app.MapPost("/internal/files/batch", (GetFilesRequest request, HttpRequest http) => request.FileIds
    .Where(files.ContainsKey)
    .Select(id => files[id] with { Url = request.IncludeUrls ? $"{http.Scheme}://{http.Host}/files/{id}" : null }));

app.Run();
