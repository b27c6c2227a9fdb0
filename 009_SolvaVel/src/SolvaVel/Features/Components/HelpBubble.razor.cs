/*
 * Wraps HelpAnchor, passing through Id, Title and the child content.
 */
using NorriLor.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace LcComponents;

public class HelpBubble : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }


    [Parameter] public string Uri { get; set; }

    [Parameter] public string Id { get; set; }
    [Parameter] public string Title { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HelpAnchor>(0);
        builder.AddComponentParameter(1, "Id", Id);
        builder.AddComponentParameter(2, "Title", Title);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }
}
