/*
 * Renders the end-of-life card by delegating to RowCardDetailTemplate with both year fields turned
 * off. It passes the node's included modules sorted by Code. In edit mode it adds one numeric
 * field for one-time revenue, labelled with the node's End year, which writes Node.OccurrenceCost
 * and notifies the cascading RowCards.
 */
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class RowCardEndOfLife : ComponentBase
{
    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }

    [CascadingParameter(Name = "RowCards")]
    private RowCards? rowCards { get; set; }
    [Parameter]
    public LcNode Node { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RowCardDetailTemplate>(0);
        builder.AddComponentParameter(1, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(2, "ShowStart", false);
        builder.AddComponentParameter(3, "ShowEnd", false);
        builder.AddComponentParameter(4, "Node", Node);
        // Node.CostType serves as the localization key for the title.
        builder.AddComponentParameter(5, "LccTitle", (string)localizer[Node.CostType]);
        // Keeps only LcModule flats whose Exclude is false, ordered by Code. The cast matches the
        // template's IEnumerable<LcNode> parameter, and the query is re-evaluated each time it is
        // enumerated.
        builder.AddComponentParameter(6, "Modules", (IEnumerable<LcNode>)Node.Flats.Where(f => f is LcModule && !f.Exclude).OrderBy(m => m.Code));
        // The template renders this fragment inside its first grid. In read-only mode it renders
        // nothing, and the template also hides the year fields, leaving that grid empty.
        builder.AddComponentParameter(7, "LccChildContent", (RenderFragment)(content =>
        {
            if (!ReadOnly)
            {
                content.OpenComponent<MudItem>(8);
                content.AddComponentParameter(9, "md", 12);
                content.AddComponentParameter(10, "xs", 12);
                content.AddComponentParameter(11, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<LccNumericField<decimal?>>(12);
                    // Negative amounts are bounded by Min 0, and Format N2 shows two decimal
                    // places.
                    item.AddComponentParameter(13, "Min", (decimal?)0m);
                    item.AddComponentParameter(14, "HideSpinButtons", true);
                    item.AddComponentParameter(15, "Class", "alignright");
                    item.AddComponentParameter(16, "Format", "N2");
                    // Built from two localized words and the End year. For example, End = 2050
                    // gives "<OneTimeRevenue> <InYear> 2050", while a null End leaves a trailing
                    // space.
                    item.AddComponentParameter(17, "Label", $"{localizer["OneTimeRevenue"]} {localizer["InYear"]} {Node.End}");
                    item.AddComponentParameter(18, "Variant", Variant.Outlined);
                    item.AddComponentParameter(19, "Margin", Margin.Dense);
                    item.AddComponentParameter(20, "Immediate", true);
                    item.AddComponentParameter(21, "Value", Node.OccurrenceCost);
                    item.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                    {
                        // The cost is stored before the parent is notified, so
                        // ChildCardValueChanged sees the new amount.
                        Node.OccurrenceCost = value;
                        rowCards?.ChildCardValueChanged();
                    }));
                    item.CloseComponent();
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

}
