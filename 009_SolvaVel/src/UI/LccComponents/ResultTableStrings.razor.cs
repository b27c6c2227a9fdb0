/*
 * Shows a list of string rows as a dense, striped, bordered MudBlazor table with one header cell
 * per entry in Headers. Each row is paired with Headers by position. Each header name also becomes
 * the cell's DataLabel, which MudTable shows beside the value when it switches to its stacked
 * layout below the Md breakpoint.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections.Generic;
using System.Linq;

namespace LcComponents;

public class ResultTableStrings : ComponentBase
{
    [Parameter]
    public List<string> Headers { get; set; }
    [Parameter]
    public List<string[]> Values { get; set; }
    [Inject]
    private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<string[]>>(0);
        builder.AddComponentParameter(1, "Items", Values);
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Breakpoint", Breakpoint.Md);
        builder.AddComponentParameter(5, "Striped", true);
        builder.AddComponentParameter(6, "Bordered", true);
        builder.AddAttribute(7, "HeaderContent", (RenderFragment)(headerBuilder =>
        {
            // Headers is enumerated directly, so it must be non-null when the header renders.
            foreach (var header in Headers)
            {
                headerBuilder.OpenComponent<MudTh>(8);
                headerBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(10, header)));
                headerBuilder.CloseComponent();
            }
        }));
        builder.AddAttribute(11, "RowTemplate", (RenderFragment<string[]>)(row => rowBuilder =>
        {
            // Zip stops at the shorter sequence. With Headers ["A","B"], a row ["1","2","3"] shows
            // two cells and a row ["1"] shows one.
            foreach (var cell in row.Zip(Headers, (val, name) => (Value: val, Name: name)))
            {
                rowBuilder.OpenComponent<MudTd>(12);
                rowBuilder.AddComponentParameter(13, "DataLabel", cell.Name);
                rowBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(15, cell.Value)));
                rowBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
