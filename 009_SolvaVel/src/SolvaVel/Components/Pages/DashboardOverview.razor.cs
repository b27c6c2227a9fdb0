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
    private const string OpenIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M22,12c0-5.52-4.48-10-10-10C6.48,2,2,6.48,2,12s4.48,10,10,10C17.52,22,22,17.52,22,12z M4,12c0-4.42,3.58-8,8-8 c4.42,0,8,3.58,8,8s-3.58,8-8,8C7.58,20,4,16.42,4,12z M16,12l-4,4l-1.41-1.41L12.17,13H8v-2h4.17l-1.59-1.59L12,8L16,12z\"/></g>";

    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private LcProjectService projectService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!projectService.HasProject)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Class", "ma-4");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, localizer["NoProjectLoaded"].Value)));
            builder.CloseComponent();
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
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "md", 4);
        builder.AddComponentParameter(2, "xs", 12);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(4);
            item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(6);
                card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(8);
                    header.AddComponentParameter(9, "Typo", Typo.h3);
                    header.AddAttribute(10, "ChildContent", (RenderFragment)(t => t.AddContent(11, title)));
                    header.CloseComponent();

                    header.OpenComponent<MudText>(12);
                    header.AddComponentParameter(13, "Typo", Typo.body2);
                    header.AddComponentParameter(14, "Class", "mud-text-secondary");
                    header.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, text)));
                    header.CloseComponent();
                }));
                card.AddAttribute(17, "CardHeaderActions", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIconButton>(18);
                    actions.AddComponentParameter(19, "Icon", OpenIcon);
                    actions.AddComponentParameter(20, "Size", Size.Large);
                    actions.AddComponentParameter(21, "Color", Color.Secondary);
                    actions.AddComponentParameter(22, "Disabled", !enabled);
                    actions.AddComponentParameter(23, "aria-label", title);
                    actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(route, false, false)));
                    actions.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
