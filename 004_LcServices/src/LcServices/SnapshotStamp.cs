namespace LcServices;

/// <summary>
/// Identifies a resolved-XML snapshot. Schema, AppVersion and PipelineRev describe the *rules* that
/// made the file; the rest describes the *source* and is informational. A snapshot is only ever
/// accepted when the three rule fields match this build.
/// </summary>
public sealed record SnapshotStamp(
    int Schema,
    string AppVersion,
    string PipelineRev,
    string Host,
    DateTimeOffset SavedUtc,
    string FileName,
    bool Dirty,
    long RawLength)
{
    public const int CurrentSchema = 1;

    /// <summary>
    /// Bumps when the upgrade/replacer pipeline changes rules without changing AppVersion.
    /// </summary>
    private const int ModelRev = 1;

    /// <summary>
    /// Derived from ModelRev, so ModelRev 1 gives "model1"; raising ModelRev makes every stored
    /// snapshot fail the pipelineRev check.
    /// </summary>
    public static string CurrentPipelineRev { get; } = $"model{ModelRev}";

    /// <summary>
    /// Fills the three rule fields from this build, so a stamp made here always passes
    /// IsCompatibleWithCurrentBuild.
    /// </summary>
    public static SnapshotStamp Create(string fileName, bool dirty, long rawLength) =>
        new(CurrentSchema, LcConstants.AppVersion, CurrentPipelineRev,
            LcLoadDiagnostics.HostName, DateTimeOffset.UtcNow, fileName, dirty, rawLength);

    /// <summary>
    /// Whether a snapshot written by this build can be loaded without re-running the pipeline.
    /// The reason is returned rather than logged so the caller can say *why* the cold path ran.
    /// </summary>
    public bool IsCompatibleWithCurrentBuild(out string reason)
    {
        // Checks run in order and stop at the first mismatch, so the reason names only one field.
        if (Schema != CurrentSchema)
        {
            reason = $"schema {Schema} != {CurrentSchema}";
            return false;
        }

        if (!string.Equals(AppVersion, LcConstants.AppVersion, StringComparison.Ordinal))
        {
            reason = $"appVersion {AppVersion} != {LcConstants.AppVersion}";
            return false;
        }

        if (!string.Equals(PipelineRev, CurrentPipelineRev, StringComparison.Ordinal))
        {
            reason = $"pipelineRev {PipelineRev} != {CurrentPipelineRev}";
            return false;
        }

        reason = "";
        return true;
    }
}
