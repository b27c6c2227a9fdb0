using LcServices;

namespace SolvaVel.Services;

/// <summary>Crash-recovery copy of the open project, offered again at the next start.</summary>
public interface IProjectSnapshotStore
{
    bool Enabled { get; }

    Task<bool> WriteAsync(string resolvedXml, string fileName, bool markDirty, CancellationToken ct = default);

    Task<SnapshotStamp?> PeekAsync();

    Task<string?> ReadXmlAsync();

    Task ClearAsync();
}
