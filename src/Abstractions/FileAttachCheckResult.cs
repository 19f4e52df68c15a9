using DrasaLix.Contracts.Files;

namespace DrasaLix.Client.Abstractions;

/// <summary>
/// A null error means every file may be attached.
/// </summary>
public record FileAttachCheckResult(string? Error, IReadOnlyDictionary<Guid, StoredFileDto> Files);
