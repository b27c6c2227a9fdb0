/*
 * Lays out the children of an LcAttributes collection as a wrapping row of AttributeComponent
 * chips, passing Minify and ReadOnly through to each. Each chip's selection is relayed to this
 * component's own OnSelect. With Minify set only the first two attributes are shown, and a null
 * Collection renders just the empty div.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.ObjectModel;
using System.Linq;

namespace LcComponents;


public class Attributes : ComponentBase
{
    [Parameter]
    public EventCallback<LcNode> OnSelect { get; set; }
    [Parameter]
    public LcAttributes Collection { get; set; }
    [Parameter]
    public bool ReadOnly { get; set; }
    [Parameter]
    public bool Minify { get; set; }
    /// <summary>
    /// The task returned by OnSelect is not awaited here.
    /// </summary>
    private void AttributeSelected(LcNode codes)
    {
        OnSelect.InvokeAsync(codes);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-wrap gap-0");
        if (Collection is not null)
        {
            if (Minify)
            {
                foreach (var attrib in Collection.Children.Take(2))
                {
                    builder.OpenComponent<AttributeComponent>(2);
                    builder.AddComponentParameter(3, "Minify", Minify);
                    builder.AddComponentParameter(4, "Attrib", attrib);
                    builder.AddComponentParameter(5, "ReadOnly", ReadOnly);
                    // The callback ignores the node the chip raises and forwards the captured
                    // attrib instead. Both are the same object, since AttributeComponent raises
                    // OnSelect with its own Attrib.
                    builder.AddComponentParameter(6, "OnSelect", EventCallback.Factory.Create<LcNode>(this, () => AttributeSelected(attrib)));
                    builder.CloseComponent();
                }
            }
            else
            {
                foreach (var attrib in Collection.Children)
                {
                    builder.OpenComponent<AttributeComponent>(7);
                    builder.AddComponentParameter(8, "Minify", Minify);
                    builder.AddComponentParameter(9, "Attrib", attrib);
                    builder.AddComponentParameter(10, "ReadOnly", ReadOnly);
                    builder.AddComponentParameter(11, "OnSelect", EventCallback.Factory.Create<LcNode>(this, () => AttributeSelected(attrib)));
                    builder.CloseComponent();
                }
            }
        }
        builder.CloseElement();
    }
}
