using LcInterfaces;

namespace SolvaVel.Services.Web;

/// <summary>
/// <see cref="IFileService"/> for a web host. Direct file access does not exist in a browser,
/// so reads and writes throw rather than pretending.
/// </summary>
public class StubFileService : IFileService
{
    private static Exception NoAccess() => new NotSupportedException("No file system access on web.");

    /// <summary>
    /// These members are expression-bodied, not async, so the exception leaves the call itself
    /// rather than a returned task.
    /// </summary>
    public Task<string> ReadAllTextAsync(string path) => throw NoAccess();

    public Task<byte[]> ReadAllBytesAsync(string path) => throw NoAccess();

    public Task<Stream> OpenReadAsync(string path) => throw NoAccess();

    public Task WriteAllTextAsync(string path, string contents) => throw NoAccess();

    public Task WriteStreamAsync(string path, Stream stream) => throw NoAccess();

    /// <summary>
    /// No file ever exists, so existence checks answer false instead of throwing.
    /// </summary>
    public Task<bool> ExistsAsync(string path) => Task.FromResult(false);

    public Task DeleteAsync(string path) => Task.CompletedTask;

    public string GetExtension(string path) => System.IO.Path.GetExtension(path);

    public string GetFileName(string path) => System.IO.Path.GetFileName(path);
}
