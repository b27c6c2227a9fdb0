using LcModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolvaVel.Services;

/// <summary>
/// Opening and saving projects and files, recent files and the bundled examples.
/// </summary>
public interface ILcFileHandlingService
{
    /// <summary>
    /// A null result means no project was opened.
    /// </summary>
    Task<LcProject?> OpenAsync();
    /// <summary>
    /// Open a single file by extension(s), e.g. new[] { ".xlsx", ".xls", ".lcc" }.
    /// </summary>
    Task<FileBytes?> OpenBytesAsync(string[] extensions);
    Task<bool> SaveAsync();
    Task<bool> SaveAsAsync();
    /// <summary>Save an in-memory blob under a suggested name with the given content type.</summary>
    Task<bool> SaveBytesAsAsync(byte[] data, string suggestedName, string contentType);
    /// <summary>
    /// Entries returned here are what OpenRecentAsync takes.
    /// </summary>
    Task<IReadOnlyList<string>> GetRecentFilesAsync();
    Task<LcProject?> OpenRecentAsync(string entry);
    Task<IReadOnlyList<ExampleInfo>> GetExamplesAsync();
    Task<LcProject?> OpenExampleAsync(ExampleInfo example);
    /// <summary>
    /// Whether recent files are supported; true unless an implementation says otherwise.
    /// </summary>
    public Task<bool> SupportsRecentFilesAsync() => Task.FromResult(true);
}

/// <summary>Display name + filename for one of the bundled example files.</summary>
public sealed record ExampleInfo(string DisplayName, string FileName);
