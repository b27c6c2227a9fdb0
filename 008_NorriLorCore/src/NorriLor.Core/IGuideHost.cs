namespace NorriLor.Core;

/// <summary>
/// What a guide needs from the hosting application.
/// </summary>
public interface IGuideHost
{
    bool HasProject { get; }

    Task<bool> PrepareNewProjectAsync(CancellationToken ct = default);

    /// <summary>
    /// The default ignores the project name. Hosts override it to use the name.
    /// </summary>
    public Task<bool> PrepareNewProjectAsync(string project, CancellationToken ct = default) =>
        PrepareNewProjectAsync(ct);
}
