namespace DrasaLix.Contracts.Files;

public record StoredFileDto
{
    public Guid Id { get; init; }

    public string OriginalName { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;

    public long Size { get; init; }

    public StoredFileStatusDto Status { get; init; }

    public Guid UploadedBy { get; init; }

    /// <summary>
    /// Read link, set only when the request asks for links.
    /// </summary>
    public string? Url { get; init; }
}
