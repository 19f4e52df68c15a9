/*
 * Lifecycle state of a stored file, as the service reports it.
 */
namespace DrasaLix.Contracts.Files;

public enum StoredFileStatusDto
{
    Pending,
    Uploaded,
    InUse,
}
