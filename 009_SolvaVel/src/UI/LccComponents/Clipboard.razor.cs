/*
 * Renders a fixed "Clipboard" heading as static markup, with no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace LcComponents;

public class Clipboard : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Clipboard</h3>");
    }
}
