namespace DrasaLix.Client.Abstractions;

public class FileAttachRules
{
    /// <summary>
    /// Null allows any type, an empty list rejects every file; "image/*" matches any image type.
    /// </summary>
    public IReadOnlyCollection<string>? AllowedContentTypes { get; init; }

    public long? MaxSizeBytes { get; init; }
}
