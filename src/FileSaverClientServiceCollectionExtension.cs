/*
 * Registers three things: options bound from a configuration section and validated at startup, a
 * typed HttpClient for FileSaverHttpApi built from those options, and a scoped IFileSaverClient
 * that uses it.
 */
using DrasaLix.Client.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace DrasaLix.Client;

public static class FileSaverClientServiceCollectionExtension
{
    public static IServiceCollection AddFileSaverClient(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = FileSaverClientOptions.SectionName)
    {
        // ValidateOnStart makes a relative or missing BaseUrl, or a non-positive Timeout, fail
        // when the host starts.
        services.AddOptions<FileSaverClientOptions>()
            .Bind(configuration.GetSection(sectionName))
            .Validate(
                options => Uri.TryCreate(options.BaseUrl, UriKind.Absolute, out _),
                $"{sectionName}:BaseUrl должен быть абсолютным адресом FileSaver")
            .Validate(
                options => options.Timeout > TimeSpan.Zero,
                $"{sectionName}:Timeout должен быть больше нуля")
            .ValidateOnStart();

        services.AddHttpClient<FileSaverHttpApi>((serviceProvider, httpClient) =>
        {
            var options = serviceProvider.GetRequiredService<IOptions<FileSaverClientOptions>>().Value;
            httpClient.BaseAddress = new Uri(options.BaseUrl.TrimEnd('/') + "/");
            httpClient.Timeout = options.Timeout;
        });

        services.AddScoped<IFileSaverClient, FileSaverClient>();

        return services;
    }
}
