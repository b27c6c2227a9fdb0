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
        private const string OpenIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M22,12c0-5.52-4.48-10-10-10C6.48,2,2,6.48,2,12s4.48,10,10,10C17.52,22,22,17.52,22,12z M4,12c0-4.42,3.58-8,8-8 c4.42,0,8,3.58,8,8s-3.58,8-8,8C7.58,20,4,16.42,4,12z M16,12l-4,4l-1.41-1.41L12.17,13H8v-2h4.17l-1.59-1.59L12,8L16,12z\"/></g>";

        [Inject] IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] LcProjectService projectService { get; set; }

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
        {
            int count = node?.Children.Count ?? 0;
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "md", 6);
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
                        header.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, title)));
                        header.CloseComponent();

                        header.OpenComponent<MudText>(12);
                        header.AddComponentParameter(13, "Typo", Typo.body2);
                        header.AddComponentParameter(14, "Class", "mud-text-secondary");
                        header.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, count)));
                        header.CloseComponent();
                    }));
                    card.AddAttribute(17, "CardHeaderActions", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudIconButton>(18);
                        actions.AddComponentParameter(19, "Icon", OpenIcon);
                        actions.AddComponentParameter(20, "Size", Size.Large);
                        actions.AddComponentParameter(21, "Color", Color.Secondary);
                        actions.AddComponentParameter(22, "aria-label", title);
                        actions.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(route, false, false)));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();

                    if (node?.Information?.HtmlString is { Length: > 0 } html)
                    {
                        card.OpenComponent<MudCardContent>(24);
                        card.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudText>(26);
                            content.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, (MarkupString)html)));
                            content.CloseComponent();
                        }));
                        card.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
