/*
 * Renders the page at this route as a help bubble that wraps a scenario collection component,
 * handing it the current project's shadow price scenarios with grouping turned off, a localized
 * value label and an anchor id for its actions.
 */
using SolvaVel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace LcComponents;

[Route("/shadowpricescenarios")]
public class ShadowPriceScenarios : ComponentBase
{
    [Inject]
    private LcProjectService projectService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0 to 8 are fixed literals, unique across both builders, so Blazor's
        // diffing can match frames between renders.
        builder.OpenComponent<HelpBubble>(0);
        builder.AddComponentParameter(1, "Id", "skyggeprisscenarier");
        builder.AddComponentParameter(2, "Title", "Skyggeprisscenarier");
        // The lambda runs only when the help bubble renders its child content, so it must write
        // through the supplied content builder, not the outer one.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ScenarioCollectionComponent>(4);
            // The project's list is read on each render, so the page shows whatever project the
            // service holds at that time.
            content.AddComponentParameter(5, "DevSets", projectService.Project.ShadowpriceScenarios);
            content.AddComponentParameter(6, "DoGrouping", false);
            content.AddComponentParameter(7, "ValueLabel", localizer["Price"].Value);
            content.AddComponentParameter(8, "ActionsAnchorId", "skyggepris-handlinger");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
