namespace NorriLor.Core;

/// <summary>
/// Where the help files come from (markdown per context, helptree.json, catalog.json,
/// help.index.json/.bin). Paths are relative to the help root and use '/'.
/// A missing file is <c>null</c>, not an error.
/// </summary>
public interface IHelpContentSource
{
    Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default);

    Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default);
}
