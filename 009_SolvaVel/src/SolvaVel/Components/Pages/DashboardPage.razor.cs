using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// One kind of dashboard for the open project: "compares" (the alternatives side by side), "alternatives"
/// (a sheet per active alternative) or "maintenance" (a sheet per alternative with a maintenance plan).
/// The charts are drawn off-screen first (<see cref="HiddenChartHarvester"/>) and then put on the sheets by
/// <see cref="IDashboardService"/>; each sheet is shown with its toolbar (<see cref="SvgWithToolbar"/>).
/// </summary>
[Route("/results/dashboards/{DashboardType}")]
public class DashboardPage : ComponentBase
{
    [Parameter] public string DashboardType { get; set; } = "";

    [Inject] private IDashboardService dashboardService { get; set; } = null!;
    [Inject] private LcProjectService projectService { get; set; } = null!;
    [Inject] private ViewCatalogService catalog { get; set; } = null!;
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;

    /// <summary>The report section name of the dashboard kind in the route, or null for an unknown kind.</summary>
    private string? Section => DashboardType?.ToLowerInvariant() switch
    {
        "compares" => DashboardSections.Compares,
        "alternatives" => DashboardSections.Alternatives,
        "maintenance" => DashboardSections.Maintenance,
        _ => null
    };

    private LcProject Project => projectService.Project!;

    private List<string> _svgs = [];
    private IReadOnlyList<ChartHarvestRequest>? _requests;
    private List<LcVersion> _versions = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!projectService.HasProject)
        {
            LandingCard.NoProject(builder, localizer["NoProjectLoaded"].Value);
            return;
        }

        if (Section == null)
        {
            builder.OpenComponent<NotFoundNotice>(5);
            builder.AddComponentParameter(6, "What", localizer["Dashboard"].Value);
            builder.AddComponentParameter(7, "BackTo", "results/dashboards");
            builder.AddComponentParameter(8, "BackLabel", localizer["Dashboards"].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.h3);
        builder.AddComponentParameter(11, "Class", "mb-2");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, localizer[DashboardSections.TitleKey(Section)].Value)));
        builder.CloseComponent();

        builder.OpenComponent<HiddenChartHarvester>(14);
        builder.AddComponentParameter(15, "Requests", _requests);
        builder.AddComponentParameter(16, "Harvested", EventCallback.Factory.Create<IReadOnlyDictionary<string, string>>(this, OnHarvested));
        builder.CloseComponent();

        if (_requests != null)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "d-flex justify-center ma-8");
            builder.OpenComponent<MudProgressCircular>(19);
            builder.AddComponentParameter(20, "Indeterminate", true);
            builder.AddComponentParameter(21, "Color", Color.Secondary);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_svgs.Count == 0)
        {
            builder.OpenComponent<MudAlert>(22);
            builder.AddComponentParameter(23, "Severity", Severity.Info);
            builder.AddComponentParameter(24, "Class", "ma-4");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26,
                Section == DashboardSections.Maintenance ? localizer["NoMaintenancePrerequisites"].Value : localizer["NoDataInTableYet"].Value)));
            builder.CloseComponent();
            return;
        }

        for (var i = 0; i < _svgs.Count; i++)
        {
            builder.OpenElement(27, "div");
            builder.SetKey(i);
            builder.AddAttribute(28, "class", "mb-6");
            builder.OpenComponent<SvgWithToolbar>(29);
            builder.AddComponentParameter(30, "Svg", _svgs[i]);
            builder.AddComponentParameter(31, "ShowAlternativesSelector", Section != DashboardSections.Maintenance);
            builder.AddComponentParameter(32, "SuggestedName", SuggestedName(i));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    private string SuggestedName(int index) => Section switch
    {
        DashboardSections.Compares => $"{Project.Label} - {localizer["Dashboard"]}",
        _ => $"{Project.Label} - {_versions.ElementAtOrDefault(index)?.Label} - {localizer["Dashboard"]}"
    };

    protected override async Task OnParametersSetAsync()
    {
        _svgs = [];
        _requests = null;
        _versions = [];
        if (!projectService.HasProject || Section == null)
        {
            return;
        }

        switch (Section)
        {
            case DashboardSections.Maintenance:
                // A rose chart per alternative.
                _versions = Dashboards.MaintenanceVersions(Project).ToList();
                foreach (var version in _versions)
                {
                    var chartSvg = MaintenanceRoseChartRenderer.BuildStandaloneSvg(
                        version.Knowledge?.Flats.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>(), localizer);
                    _svgs.Add(await dashboardService.MakeMaintenanceDashboardSvgAsString(version, chartSvg));
                }
                break;

            case DashboardSections.Compares:
                var requests = new List<ChartHarvestRequest>();
                AddCompareRequest(requests, "npv", DashboardService.CompareNpvView);
                AddCompareRequest(requests, "gwp", DashboardService.CompareGwpView);
                if (requests.Count == 0)
                    await OnHarvested(new Dictionary<string, string>());
                else
                    _requests = requests;
                break;

            case DashboardSections.Alternatives:
                var stacked = catalog.ById(DashboardService.AlternativeStackedView);
                var stackedResult = stacked is null ? null : catalog.Run(stacked);
                _versions = Project.ActiveVersions.ToList();

                var versionRequests = new List<ChartHarvestRequest>();
                for (var i = 0; i < _versions.Count; i++)
                {
                    // One panel per alternative, matched by the label above it.
                    var version = _versions[i];
                    var panel = stackedResult?.Panels.FirstOrDefault(p => p.Title == (version.Label ?? version.Name));
                    if (panel is not null && panel.Table.Rows.Count > 0)
                        versionRequests.Add(new ChartHarvestRequest(
                            $"stacked_{i}", stacked!.Option ?? "", panel.Table,
                            catalog.ColorsFor(panel.Table), catalog.Locale, 1220, 512));
                }
                if (versionRequests.Count == 0)
                    await OnHarvested(new Dictionary<string, string>());
                else
                    _requests = versionRequests;
                break;
        }
    }

    /// <summary>The comparison chart of the (up to five) active alternatives the sheet shows.</summary>
    private void AddCompareRequest(List<ChartHarvestRequest> requests, string key, string viewId)
    {
        var view = catalog.ById(viewId);
        if (view is null)
            return;

        var table = catalog.Run(view, Project.ActiveVersions.Take(5)).Panels.FirstOrDefault()?.Table;
        if (table is null || table.Rows.Count == 0)
            return;

        requests.Add(new ChartHarvestRequest(key, view.Option ?? "", table, catalog.ColorsFor(table), catalog.Locale, 1120, 256));
    }

    /// <summary>The harvested pictures go on the sheets.</summary>
    private async Task OnHarvested(IReadOnlyDictionary<string, string> pictures)
    {
        switch (Section)
        {
            case DashboardSections.Compares:
                var svg = await dashboardService.MakeCompareDashboardSvgAsString(
                    Project, pictures.GetValueOrDefault("npv"), pictures.GetValueOrDefault("gwp"));
                _svgs = string.IsNullOrEmpty(svg) ? [] : [svg];
                break;

            case DashboardSections.Alternatives:
                _svgs = [];
                for (var i = 0; i < _versions.Count; i++)
                    _svgs.Add(await dashboardService.MakeVersionDashboardSvgAsString(
                        _versions[i], pictures.GetValueOrDefault($"stacked_{i}")));
                break;
        }

        _requests = null;
        StateHasChanged();
    }
}
