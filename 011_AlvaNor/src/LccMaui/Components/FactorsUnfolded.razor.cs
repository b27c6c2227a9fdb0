/*
 * Renders, for each LcFactors among the node's Flats, a MudText heading with its name followed by
 * a one-column MudTable listing the decimal values of the line taken from its Resultvalues. Node
 * is the only input and must be set by the parent before rendering, because BuildRenderTree reads
 * Node.Flats directly. Entries of Flats that are not LcFactors produce no output.
 */
using System.Collections.Generic;
using System.Linq;

using LcModel;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;


namespace LcComponents;

public class FactorsUnfolded : ComponentBase
{
    [Parameter]
    public LcNode Node { get; set; } = null!;


    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The query filters by runtime type, so elements that are not LcFactors are skipped
        // instead of failing a cast. Headings and tables appear in the same order as the entries
        // in Flats.
        foreach (LcFactors dev in from f in Node.Flats
                                  where f is LcFactors
                                  select f)
        {
            LcValuesLine line = dev.Resultvalues.GetLine(dev.Name, 120);
            _ = dev.Resultvalues.PureCosts;
            __builder.OpenComponent<MudBlazor.MudText>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
            {
                __builder2.AddContent(2, dev.Name);
            });
            __builder.CloseComponent();
            __builder.OpenComponent<MudBlazor.MudTable<decimal>>(3);
            __builder.AddComponentParameter(4, "Items", RuntimeHelpers.TypeCheck<IEnumerable<decimal>>(line.Values));
            __builder.AddComponentParameter(5, "Class", "table table-striped table-bordered table-sm");
            __builder.AddComponentParameter(6, "Height", "200px");
            __builder.AddAttribute(7, "HeaderContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
            {
                __builder2.AddMarkupContent(8, "<th>Value</th>");
            });
            // MudTable calls RowTemplate once for each item in line.Values, so each decimal
            // becomes one cell under the single Value header.
            __builder.AddAttribute(9, "RowTemplate", (RenderFragment<decimal>)delegate (decimal context)
            {
                return delegate (RenderTreeBuilder __builder2)
                {
                    __builder2.OpenElement(10, "td");
                    __builder2.AddContent(11, context);
                    __builder2.CloseElement();
                };
            });
            __builder.CloseComponent();
        }
    }
}
