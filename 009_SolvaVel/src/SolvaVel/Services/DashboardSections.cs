using System;
using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace SolvaVel.Services;

/// <summary>
/// The replacement-analysis report sections as toggles. Each one is a section node in a report that can be
/// included or left out.
/// </summary>
public static class DashboardSections
{
    /// <summary>
    /// These are the node names stored in reports. Renaming one leaves existing sections unmatched.
    /// </summary>
    public const string Compares     = "dashboard_compares";
    public const string Alternatives = "dashboard_alternatives";
    public const string Maintenance  = "dashboard_maintenance";

    public static readonly IReadOnlyList<string> All = [Compares, Alternatives, Maintenance];

    /// <summary>
    /// Tells dashboard nodes apart from other report children by name alone.
    /// </summary>
    public static bool IsDashboard(string? name) => name is Compares or Alternatives or Maintenance;

    /// <summary>The UI resource key for each section's label.</summary>
    public static string TitleKey(string name) => name switch
    {
        Compares     => "Compares",
        Alternatives => "Alternatives",
        Maintenance  => "MaintenanceDashboard",
        _            => name ?? string.Empty
    };

    /// <summary>The dashboard section node in a report, if present.</summary>
    public static LcNode? InReport(LcReport report, string name) =>
        report.Children.Cast<LcNode>().FirstOrDefault(c => c.Name == name);

    /// <summary>Show or hide a dashboard section in a report. Adds it when turned on and missing; never removes it.</summary>
    public static void Toggle(LcReport report, string name, bool on)
    {
        LcNode? existing = InReport(report, name);
        if (existing == null)
        {
            // Turning off a missing section does nothing, so no node is created only to be
            // excluded.
            if (!on) return;
            report.AddChild(new LcReportSection { Name = name, Type = "dashboard" });
            return;
        }
        // An existing section is flagged through Include, not removed, so the node and its place
        // in the report stay.
        existing.Include = on;
    }
}
