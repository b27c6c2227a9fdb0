using System;
using System.Collections.Generic;
using System.Linq;

using LcModel;

using LcServices;

using LcViews;

using AlvaNor.Services;

using SolvaVel.Resources.ResourceFiles;

using Microsoft.Extensions.Localization;

namespace SolvaVel.Services;

/// <summary>
/// Bridges the shared <see cref="ViewEngine"/> to the UI: runs views against the open
/// project, localises labels, carries the money pill, and hands labels colours.
/// </summary>
public class ViewCatalogService
{
    private readonly LcProjectService _projectService;
    private readonly IStringLocalizer<AppResources> _localizer;
    private readonly IAppColorService _colors;

    public ViewCatalogService(LcProjectService projectService, IStringLocalizer<AppResources> localizer, IAppColorService colors)
    {
        _projectService = projectService;
        _localizer = localizer;
        _colors = colors;
    }

    /// <summary>The name of the culture the labels are shown in.</summary>
    public string Locale => LccCulture.Culture.Name;

    public IReadOnlyList<ViewDefinition> All() => Presets.All;

    public ViewDefinition? ById(string id)
        => id is null
            ? null
            : All().FirstOrDefault(v => string.Equals(v.Id, id, StringComparison.OrdinalIgnoreCase));

    public string DisplayName(ViewDefinition view) => view.DisplayName(Localize);

    /// <summary>The money pill, localised.</summary>
    public string MoneyUnit => _localizer["Unit_Kroner"];

    /// <summary>
    /// The views that would turn up something from the open project as it stands, so the
    /// strip marks the ones worth opening and leaves the rest quiet.
    ///
    /// One probe of the project answers for every view.
    /// </summary>
    public IReadOnlySet<string> ViewsWithData()
    {
        LcProject? project = _projectService.HasProject ? _projectService.Project : null;
        if (project is null)
        {
            return new HashSet<string>();
        }

        ViewEngine.ViewProbe probe = _engine.Probe(project, project.ActiveVersions.ToList());
        return All().Where(v => probe.HasData(v.Spec)).Select(v => v.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public ViewResult Run(ViewDefinition view, string? parameter = null, string? unit = null)
    {
        LcProject? project = _projectService.HasProject ? _projectService.Project : null;
        return _engine.Run(project, SpecFor(view, parameter, unit), project?.ActiveVersions.ToList(), Localize);
    }

    /// <summary>
    /// For the side-by-side compare mode, which lays its own dates out rather than taking
    /// the project's.
    /// </summary>
    public ViewResult Run(ViewDefinition view, IEnumerable<LcVersion> versions, string? parameter = null, string? unit = null)
    {
        LcProject? project = _projectService.HasProject ? _projectService.Project : null;
        return _engine.Run(project, SpecFor(view, parameter, unit), versions.ToList(), Localize);
    }

    /// <summary>
    /// What the current selection can be grouped by, taken from the open project rather than
    /// a parameter list kept in the UI.
    /// </summary>
    public IReadOnlyList<string> ParameterOptions(ViewDefinition view)
    {
        string? parameter = view.Parameter;
        if (parameter is null)
        {
            return Array.Empty<string>();
        }
        LcProject? project = _projectService.HasProject ? _projectService.Project : null;
        return _engine.DimensionValues(project, view.Spec, parameter, project?.ActiveVersions.ToList());
    }

    /// <summary>
    /// The definition with the user's choice applied: the parameter value as a filter
    /// alongside whatever the view already carries, and the money unit as the measure's pill.
    /// </summary>
    private static ViewSpec SpecFor(ViewDefinition view, string? parameter, string? unit)
    {
        ViewSpec spec = view.Spec;
        string? parameterName = view.Parameter;
        if (parameterName is not null && parameter is not null)
        {
            List<Filter> filters = [.. spec.Filters ?? Array.Empty<Filter>()];
            filters.Add(new Filter(parameterName, new[] { parameter }));
            spec = spec with { Filters = filters };
        }
        return unit is null ? spec : spec with { Unit = unit };
    }

    /// <summary>
    /// Column names mapped to their colours: a version's own colour or its place in the
    /// alternatives' tone, otherwise whatever colour the name itself has. Group columns get none.
    /// </summary>
    public IReadOnlyDictionary<string, string> ColorsFor(TableResult table)
    {
        Dictionary<string, string> colors = new(StringComparer.Ordinal);
        if (!_projectService.HasProject)
        {
            return colors;
        }

        List<LcVersion> versions = _projectService.Project!.ActiveVersions.ToList();
        foreach (ResultColumn column in table.Columns)
        {
            if (column.Kind != ColumnKind.Number)
            {
                continue;
            }
            //Matched on the version's label, or its own name when it has no label.
            LcVersion? version = versions.FirstOrDefault(v => (v.Label ?? v.Name) == column.Name);
            if (version is not null)
            {
                colors[column.Name] = string.IsNullOrEmpty(version.Color)
                    ? _colors.GetHexColor(AppColorService.ColorTone.Alternatives, version.Index)
                    : version.Color;
                continue;
            }
            if (_colors.TryGetHexColorForName(column.Name, out string taxonomy))
            {
                colors[column.Name] = taxonomy;
            }
        }
        return colors;
    }

    private string Localize(string key) => _localizer[key];
    private readonly ViewEngine _engine = ViewEngine.Default();
}
