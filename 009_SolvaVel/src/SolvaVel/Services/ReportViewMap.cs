using LcModel;
using LcViews;

namespace SolvaVel.Services;

/// <summary>
/// Maps an LCC predefined-report subsection (an <c>NppSubSectionName</c> string, e.g. <c>netPresentValues</c>)
/// to its generic LcViews.Engine view (PRD-9 task 2.1), so reports render through the shared engine instead of
/// embedded Blazor pages. Subsections with no equivalent view (further analyses e.g. <c>monte_carlo=</c>, and
/// <c>displayType=ReportImage</c>) return null so the caller falls back to the generic
/// <see cref="Pages.Reports.UnderConstruction"/> page. Two are intentionally degraded: <c>perAreaUnit</c> lacks the
/// "all groups at year 0" column the report has, and <c>perPartOfProject</c> shows no part-split columns (both noted at their map entry).
/// </summary>
public static class ReportViewMap
{
    /// <summary>Stable for a given subsection. <see cref="ResolveParameter"/> picks the option for <c>Parameter</c> and returns <c>Options[0]</c> when the project has no matching main or secondary system, so the subsection still renders. <c>Transpose</c> marks reports whose period table is shown through <see cref="ReportViewMap.Transpose(TableResult)"/>.</summary>
    public sealed record Entry(string ViewId, ViewMode Mode, TagParameter Parameter = TagParameter.None, bool Transpose = false);

    public enum TagParameter
    {
        None,

        First,

        Primary,

        Secondary
    }

    // Where the C# source's port is unambiguous it is noted; gaps are flagged in the port notes (PRD-9 task 2.1).
    private static readonly Dictionary<string, Entry> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        // Per alternative
        ["netpresentvalues"] = new("maincostgroupswithnpv", ViewMode.Both, Transpose: true),
        ["perareaunit"] = new("perareaunit", ViewMode.Both), //NOTE: drops C#'s "all groups at year 0" column (PRD-9 task 2.4).
        ["costsbygroup"] = new("costsbygroup", ViewMode.Both),
        ["costsbyrows"] = new("costsbyrows", ViewMode.Both),
        ["versionscompare"] = new("versionscompare", ViewMode.Both),
        ["keyfigures"] = new("keyfigures", ViewMode.Both),
        ["prerequisites"] = new("prerequisites", ViewMode.Both), //NOTE (PRD-9 task 2.7): text is rendered as a continuous table, not literally "the documentation area was enlarged" (the original HTML also maxes the per-column text width).
        ["costtypesperyear"] = new("npvversionstacked", ViewMode.Both), // no engine view for "cost types per year" (NPV-valued in the main) - approximated with the version-stacked NPV chart.
        ["gwp"] = new("gwp", ViewMode.Both),
        ["gwpbycode"] = new("gwpbycode", ViewMode.Both),
        ["gwpmodulesperyear"] = new("gwpmodulesperyear", ViewMode.Both),

        // Parameterized per-alternative (a tag for the cost/GWP breakdowns, a main/secondary system for the two below)
        ["costsbycode"] = new("costsbytag", ViewMode.Both, TagParameter.First),
        ["costsbyprimary"] = new("costsbytag", ViewMode.Both, TagParameter.Primary),
        ["costsbysecondary"] = new("costsbytag", ViewMode.Both, TagParameter.Secondary),
        ["perpartofproject"] = new("perareaunit", ViewMode.Both), //NOTE (PRD-9 task 2.4): drops C#'s per-part-of-project column split (main/secondary, guide/equipment) - Place-level fields the PRD keeps out of the observable surface.

        // Alternative comparison
        ["maincostgroups"] = new("maincostgroups", ViewMode.Comparison),
        ["maincostgroupswithnpv"] = new("maincostgroupswithnpv", ViewMode.Comparison),
        ["summednetpresentvalues"] = new("summednetpresentvalues", ViewMode.Comparison),
        ["npvversionstacked"] = new("npvversionstacked", ViewMode.Comparison),
        ["gwpsummed"] = new("gwpsummed", ViewMode.Comparison),
        ["summedgwpprices"] = new("summedgwpprices", ViewMode.Comparison)
    };

    public static Entry? Find(string? subsectionName)
    {
        // A null or unknown subsection returns null, and the caller falls back to the generic
        // page.
        return subsectionName is not null && Map.TryGetValue(subsectionName, out var e) ? e : null;
    }

    /// <summary>The option to render: the project's matching main/secondary system name when it has one, else the first option.</summary>
    public static string? ResolveParameter(Entry entry, LcProject project, IReadOnlyList<string> options)
    {
        // Unparameterised entries, or an empty option list, have nothing to pick.
        if (entry.Parameter == TagParameter.None || options.Count == 0)
        {
            return null;
        }
        // TagParameter.First yields no system name here, so it always resolves to options[0].
        var systemName = entry.Parameter switch
        {
            TagParameter.Primary => project.PrimarySystem?.Label,
            TagParameter.Secondary => project.SecondarySystem?.Label,
            _ => (string?)null
        };
        // For example, a primary system labelled "heating" with options ["Cooling", "Heating"]
        // resolves to "Heating". When the label is absent from the options, the result is
        // options[0].
        return systemName is not null && options.Contains(systemName, StringComparer.OrdinalIgnoreCase) ? systemName : options[0];
    }

    /// <summary>Transpose a table whose first column is a period: each source row becomes a column and each remaining non-period column a row; any other table is returned unchanged.</summary>
    public static TableResult Transpose(TableResult table)
    {
        // An empty table, or one whose first column is not a Year, is returned as is.
        if (table.Columns.Count == 0 || table.Columns[0].Kind != ColumnKind.Year)
        {
            return table;
        }

        // The first column keeps the source period column's descriptor. From then on it holds the
        // labels of the former columns.
        var columns = new List<ResultColumn> { table.Columns[0] };
        foreach (object?[] row in table.Rows)
        {
            // Each source row's period value becomes a column id and header; a null period gives
            // an empty one.
            var vid = row[0]?.ToString() ?? string.Empty;
            columns.Add(ResultColumn.Number(vid, vid));
        }

        var rows = new List<object?[]>();
        // For example, columns [Year, A, B] with rows [2024, 1, 2] and [2025, 3, 4] become columns
        // [Year, 2024, 2025] with rows [A, 1, 3] and [B, 2, 4].
        for (var c = 1; c < table.Columns.Count; c++)
        {
            // Any further period columns are dropped rather than becoming rows.
            if (table.Columns[c].Kind != ColumnKind.Year)
            {
                var newRow = new object?[columns.Count];
                newRow[0] = table.Columns[c].Label;
                for (var r = 0; r < table.Rows.Count; r++)
                {
                    // Missing cells in rows shorter than the header become null.
                    newRow[r + 1] = c < table.Rows[r].Length ? table.Rows[r][c] : null;
                }
                rows.Add(newRow);
            }
        }

        return new TableResult(columns, rows);
    }
}
