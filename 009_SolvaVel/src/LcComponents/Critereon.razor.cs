/*
 * Shows one criterion node as a card with an info button, the node's label, a star rating and a
 * text field for the reason behind the score. OnInitializedAsync reads the project's criteria
 * system children. Their labels name each step, and the first and last child amounts set the
 * lowest and highest allowed score. The Rating property turns Node.Amount into a 1-based star
 * position and back. Both the rating control and the comment field write straight into Node, so
 * edits change the shared model without a separate save step.
 */
using LcModel;
using LcServices;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Svg.Skia;
using LcViews;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

public class Critereon : ComponentBase
{
    [Inject] private IHelpService helpService { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
    [Inject] private AppState appState { get; set; }
    [Inject] private LcProjectService projectService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Must be set before initialization, because OnInitializedAsync reads its Amount through
    /// Rating.
    /// </summary>
    [Parameter] public LcNode Node { get; set; }

    private List<string> ScoreNames;
    private string[] labels;

    /// <summary>
    /// Set in OnInitializedAsync from the first and last criteria children. The range therefore
    /// assumes the children run from the lowest amount to the highest.
    /// </summary>
    int tickMin;
    int tickMax;
    int tickCount;

    string nodeValueAsText;

    /// <summary>
    /// Maps Node.Amount to the 1-based star index that MudRating uses. With tickMin 0 and an Amount
    /// of 2, the getter gives 2 - 0 + 1 = 3.
    /// </summary>
    int Rating
    {
        get =>(int)Node.Amount.Value - tickMin + 1;

        set
        {
            var max = tickMax;
            var min = tickMin;
            // Reverses the getter's offset and keeps the result inside the configured range. With
            // tickMin 0, tickMax 4 and star 3, this stores 3 + (0 - 1) = 2. A value past the end
            // clamps to 4.
            int clamped = Math.Clamp(value + (tickMin - 1), min, max);
            Node.Amount = clamped;
        }
    }

    /// <summary>
    /// Builds the card by hand with fixed sequence numbers, which Blazor uses to match elements
    /// between renders. Keep each number unique and stable when adding or moving calls.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(2);
            card.AddAttribute(3, "CardHeaderAvatar", (RenderFragment)(avatar =>
            {
                avatar.OpenComponent<NodeInfoButton>(4);
                avatar.AddComponentParameter(5, "Node", Node);
                avatar.AddComponentParameter(6, "ReadOnly", true);
                avatar.CloseComponent();
            }));
            card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(8);
                header.AddComponentParameter(9, "Typo", Typo.h4);
                header.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, Node.Label)));
                header.CloseComponent();
            }));
            card.AddAttribute(12, "CardHeaderActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudTooltip>(13);
                actions.AddComponentParameter(14, "Text", helpService["CritereonRating"]);
                actions.AddComponentParameter(15, "Delay", appState.TootltipDelay);
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudText>(17);
                    tooltip.AddComponentParameter(18, "Typo", Typo.subtitle2);
                    tooltip.AddComponentParameter(19, "Align", Align.Center);
                    tooltip.AddAttribute(20, "ChildContent",
                        (RenderFragment)(text => text.AddContent(21, (string)localizer["Rating"])));
                    tooltip.CloseComponent();
                    tooltip.AddMarkupContent(22, "\r\n      \r\n            \r\n                ");
                    tooltip.OpenComponent<MudRating>(23);
                    // One star per integer step between tickMin and tickMax, including both ends.
                    tooltip.AddComponentParameter(24, "MaxValue", tickCount);
                    tooltip.AddComponentParameter(25, "FullIcon",
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 17.27 18.18 21l-1.64-7.03L22 9.24l-7.19-.61L12 2 9.19 8.63 2 9.24l5.46 4.73L5.82 21z\"/>");
                    tooltip.AddComponentParameter(26, "EmptyIcon",
                        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M22 9.24l-7.19-.62L12 2 9.19 8.63 2 9.24l5.46 4.73L5.82 21 12 17.27 18.18 21l-1.63-7.03L22 9.24zM12 15.4l-3.76 2.27 1-4.28-3.32-2.88 4.38-.38L12 6.1l1.71 4.04 4.38.38-3.32 2.88 1 4.28L12 15.4z\"/>");
                    tooltip.AddComponentParameter(27, "Color", Color.Secondary);
                    tooltip.AddComponentParameter(28, "FullIconColor", (Color?)Color.Secondary);
                    tooltip.AddComponentParameter(29, "EmptyIconColor", (Color?)Color.Secondary);
                    tooltip.AddComponentParameter(30, "SelectedValue", Rating);
                    // Goes through the Rating setter, so a click is clamped and written into
                    // Node.Amount.
                    tooltip.AddComponentParameter(31, "SelectedValueChanged",
                        EventCallback.Factory.Create<int>(this, value => { Rating = value; }));
                    tooltip.CloseComponent();
                    tooltip.AddMarkupContent(32, "\r\n            ");
                    tooltip.OpenComponent<MudText>(33);
                    tooltip.AddComponentParameter(34, "Align", Align.Center);
                    // Shows the label of the child at position Rating - 1, which is Amount -
                    // tickMin. This matches the chosen score only while child amounts are
                    // consecutive integers starting at tickMin.
                    tooltip.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, labels[Rating - 1])));
                    tooltip.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            card.CloseComponent();
            card.AddMarkupContent(37, "\r\n    ");
            card.OpenComponent<MudCardContent>(38);
            card.AddAttribute(39, "ChildContent", (RenderFragment)(cardContent =>
            {
                cardContent.OpenComponent<MudTextField<string>>(40);
                cardContent.AddAttribute(41, "spellcheck", "false");
                cardContent.AddComponentParameter(42, "Variant", Variant.Outlined);
                cardContent.AddComponentParameter(43, "Lines", 4);
                cardContent.AddComponentParameter(44, "Label", (string)localizer["ReasonForScore"]);
                cardContent.AddComponentParameter(45, "Value", Node.Comment);
                // Every edit is stored in Node.Comment at once.
                cardContent.AddComponentParameter(46, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { Node.Comment = value; }));
                cardContent.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override Task OnInitializedAsync()
    {
        labels = projectService.Project.CriteriaSystem.Children.Select(s => s.Label.ToString()).ToArray();
        ScoreNames = new List<string>(labels);
        // Each child's amount is cast to int, so any fractional part is dropped before the range
        // is set.
        var ticks = projectService.Project.CriteriaSystem.Children.Select(s => (int)s.Amount).ToList();
        tickMin = ticks.First();
        tickMax = ticks.Last();
        // Counts both ends, so amounts 1 through 5 give 5 stars.
        tickCount = tickMax - tickMin + 1;
        // Runs after tickMin is set, because Rating depends on it.
        nodeValueAsText = labels[Rating - 1];
        return base.OnInitializedAsync();
    }
}
