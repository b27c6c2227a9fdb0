using LcServices;

namespace SolvaVel.Services;

/// <summary>Fallback when no browser store is wired (desktop, tests) - recovery simply never offers.</summary>
public sealed class NullProjectSnapshotStore : IProjectSnapshotStore
{
    /// <summary>
    /// Callers can check this before snapshotting; the members below are no-ops regardless.
    /// </summary>
    public bool Enabled => false;

    /// <summary>
    /// Returns false so no caller takes a snapshot as written.
    /// </summary>
    public Task<bool> WriteAsync(string resolvedXml, string fileName, bool dirty, CancellationToken ct = default) => Task.FromResult(false);

    public Task<SnapshotStamp?> PeekAsync() => Task.FromResult<SnapshotStamp?>(null);

    public Task<string?> ReadXmlAsync() => Task.FromResult<string?>(null);

    public Task ClearAsync() => Task.CompletedTask;
}
