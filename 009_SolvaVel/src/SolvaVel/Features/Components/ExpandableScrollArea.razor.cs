/*
 * Shows a "Fuld" button above a scrolling paper that renders Content as raw markup. Each click
 * switches the paper's height between 100px and 100% and re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents;

public class ExpandableScrollArea : ComponentBase
{
    private bool isExpanded = false;
    /// <summary>
    /// Height passed to the paper; ToggleExpand keeps it in step with isExpanded.
    /// </summary>
    string height = "100px";

    [Parameter]
    public string Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpand));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, "Fuld")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.OpenComponent<MudPaper>(5);
        builder.AddComponentParameter(6, "Height", height);
        builder.AddComponentParameter(7, "Style", "overflow:scroll;");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, (MarkupString)Content)));
        builder.CloseComponent();
    }

    private void ToggleExpand()
    {
        isExpanded = !isExpanded;
        height = isExpanded ? "100%" : "100px";
        StateHasChanged();
    }

    private void Expand()
    {
        isExpanded = true;
    }

    private void Collapse()
    {
        isExpanded = false;
    }
}
