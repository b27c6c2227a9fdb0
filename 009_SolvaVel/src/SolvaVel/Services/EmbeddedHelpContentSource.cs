using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NorriLor.Core;

namespace SolvaVel.Services;

/// <summary>
/// Reads help markdown from the app's embedded resources instead of from disk. The help content
/// ships inside SolvaVel.dll under the SolvaVel.Help.&lt;lang&gt;.* prefix.
/// </summary>
public sealed class EmbeddedHelpContentSource : IHelpContentSource
{
    private readonly string _language;

    public EmbeddedHelpContentSource(string language = "da") => _language = language;

    /// <summary>Build manifest name for help-relative path "start/intro.md".</summary>
    private string ManifestName(string relativePath) =>
        $"SolvaVel.Help.{_language}.{relativePath.Replace('/', '.')}";

    /// <summary>
    /// Reads synchronously and returns a completed task. The token is not checked.
    /// </summary>
    public Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default)
    {
        using var stream = Open(relativePath);
        // A missing resource gives null, not an exception.
        if (stream == null) return Task.FromResult<string?>(null);
        using var reader = new StreamReader(stream);
        return Task.FromResult<string?>(reader.ReadToEnd());
    }

    public Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default)
    {
        using var stream = Open(relativePath);
        if (stream == null) return Task.FromResult<byte[]?>(null);
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return Task.FromResult<byte[]?>(ms.ToArray());
    }

    private Stream? Open(string relativePath)
    {
        // Looks only in the assembly that holds this type.
        var asm = typeof(EmbeddedHelpContentSource).Assembly;
        // With language "da", "start/intro.md" becomes "SolvaVel.Help.da.start.intro.md". Slashes
        // turn into dots, as in embedded resource names.
        return asm.GetManifestResourceStream(ManifestName(relativePath));
    }
}
