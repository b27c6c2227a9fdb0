using LcModel;

using LcServices;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

using System;

using SolvaVel.Resources.ResourceFiles;


namespace LcComponents
{
    /// <summary>
    /// The landing of the calculation prerequisites: one card each for the library, the price developments,
    /// the impact scenarios, the shadow prices and the maintenance prerequisites, opening their pages.
    /// </summary>
    [Route("/prerequisites")]
    public class Prerequisites : ComponentBase
    {
        [Inject] IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] LcProjectService projectService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!projectService.HasProject)
            {
                LandingCard.NoProject(builder, localizer["NoProjectLoaded"].Value);
                return;
            }

            var project = projectService.Project;
            builder.OpenComponent<MudGrid>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<HelpBubble>(7);
                grid.AddComponentParameter(8, "Id", "beregningsforudsaetninger");
                grid.CloseComponent();

                grid.OpenRegion(9);
                BuildCard(grid, localizer["Library"], project.CostDataBreakdowns, "library/mainlibraries");
                grid.CloseRegion();

                grid.OpenRegion(10);
                BuildCard(grid, localizer["PriceDevelopments"], project.DevelopmentSets, "developmentsets");
                grid.CloseRegion();

                grid.OpenRegion(11);
                BuildCard(grid, localizer["Impactscenarios"], project.ImpactScenarios, "impactscenarios");
                grid.CloseRegion();

                grid.OpenRegion(12);
                BuildCard(grid, localizer["Shadowprices"], project.ShadowpriceScenarios, "shadowpricescenarios");
                grid.CloseRegion();

                grid.OpenRegion(13);
                BuildCard(grid, localizer["Maintenance"], project.MaintenancePrerequisites, "maintenanceprerequisites");
                grid.CloseRegion();
            }));
            builder.CloseComponent();
        }

        /// <summary>A card with the title, the number of sets (libraries) in the node, its description and a button to the page.</summary>
        private void BuildCard(RenderTreeBuilder builder, string title, LcNode? node, string route)
            => LandingCard.Build(builder, this, NavigationManager, 6, title, (node?.Children.Count ?? 0).ToString(), route, html: node?.Information?.HtmlString);
    }
}
