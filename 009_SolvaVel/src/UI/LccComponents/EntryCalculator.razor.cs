/*
 * Renders a fixed "EntryCalculator" heading as static markup, whatever decimal InitialValue the
 * parent passes in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace LcComponents;

public class EntryCalculator : ComponentBase
{
    [Parameter]
    public decimal InitialValue { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>EntryCalculator</h3>");
    }
}
