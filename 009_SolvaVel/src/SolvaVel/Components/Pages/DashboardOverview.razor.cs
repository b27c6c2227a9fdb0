using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// The dashboards' landing: a card per dashboard (comparison, alternatives, maintenance) that opens it.
/// The maintenance dashboard is only offered when an alternative has a maintenance plan.
/// </summary>
[Route("/results/dashboards")]
public class DashboardOverview : ComponentBase
{
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private LcProjectService projectService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!projectService.HasProject)
        {
            LandingCard.NoProject(builder, localizer["NoProjectLoaded"].Value);
            return;
        }

        var project = projectService.Project!;
        var maintenanceVersions = Dashboards.MaintenanceVersions(project).Count();

        builder.OpenComponent<MudGrid>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<HelpBubble>(7);
            grid.AddComponentParameter(8, "Id", "dashboard-ark");
            grid.CloseComponent();

            grid.OpenRegion(9);
            BuildCard(grid, localizer[DashboardSections.TitleKey(DashboardSections.Compares)], $"{project.ActiveVersions.Count()} {localizer["Alternatives"]}", "results/dashboards/compares", true);
            grid.CloseRegion();

            grid.OpenRegion(10);
            BuildCard(grid, localizer[DashboardSections.TitleKey(DashboardSections.Alternatives)], $"{project.ActiveVersions.Count()} {localizer["Alternatives"]}", "results/dashboards/alternatives", true);
            grid.CloseRegion();

            grid.OpenRegion(11);
            BuildCard(grid, localizer[DashboardSections.TitleKey(DashboardSections.Maintenance)],
                maintenanceVersions > 0 ? $"{maintenanceVersions} {localizer["Alternatives"]}" : localizer["NoMaintenancePrerequisites"].Value,
                "results/dashboards/maintenance", maintenanceVersions > 0);
            grid.CloseRegion();
        }));
        builder.CloseComponent();
    }

    private void BuildCard(RenderTreeBuilder builder, string title, string text, string route, bool enabled)
        => LandingCard.Build(builder, this, NavigationManager, 4, title, text, route, enabled);
}
