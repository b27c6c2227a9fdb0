using LcModel;

namespace SolvaVel.Services;

/// <summary>Which alternatives the maintenance dashboard is drawn for.</summary>
public static class Dashboards
{
    /// <summary>The alternatives that have a maintenance plan (a maintenance calculation type is chosen).</summary>
    public static IEnumerable<LcVersion> MaintenanceVersions(LcProject project) =>
        project.Versions.Children.OfType<LcVersion>().Where(v => !string.IsNullOrEmpty(v.MaintenanceCalculationType));
}
