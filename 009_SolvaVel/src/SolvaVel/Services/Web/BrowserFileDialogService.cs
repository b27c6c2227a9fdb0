using AlvaNor.Services;

using LcInterfaces;

namespace SolvaVel.Services.Web;

/// <summary>
/// Adapter onto <see cref="IFileDialogService"/> for the web app, delegating saving to the
/// existing <see cref="ILcFileHandlingService"/>. Save resolves <c>Success=false</c>
/// (FilePath null) when the user cancels; picking a file always resolves a failed result.
/// </summary>
public class BrowserFileDialogService : IFileDialogService
{
    private readonly ILcFileHandlingService _fileHandling;

    public BrowserFileDialogService(ILcFileHandlingService fileHandling)
    {
        _fileHandling = fileHandling;
    }

    public Task<FileDialogResult?> PickFileAsync(string? title, IReadOnlyList<FileDialogFilter>? filters = null)
    {
        return Task.FromResult<FileDialogResult?>(new FileDialogResult { Success = false });
    }

    public async Task<FileDialogResult> SaveFileAsync(string? suggestedName, Stream stream)
    {
        using MemoryStream ms = new();
        // The whole stream is buffered because the save call takes a byte array. Copying starts at
        // the stream's current position.
        await stream.CopyToAsync(ms);
        bool ok = await _fileHandling.SaveBytesAsAsync(ms.ToArray(), suggestedName!, "application/octet-stream");
        // The browser gives no real path, so FilePath and FileName both report the suggested name
        // on success.
        return new FileDialogResult { Success = ok, FilePath = ok ? suggestedName : null, FileName = ok ? suggestedName : null };
    }
}
