// Stand-in for MudBlazor.Markdown (not served by any registry here): the MudMarkdown component renders
// its markdown Value as HTML through Markdig. Only the members SolvaVel calls.
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MudBlazor;

public class MudMarkdown : ComponentBase
{
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

    /// <summary>The markdown text to show.</summary>
    [Parameter] public string? Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mud-markdown-body");
        builder.AddMarkupContent(2, string.IsNullOrEmpty(Value) ? string.Empty : Markdown.ToHtml(Value, Pipeline));
        builder.CloseElement();
    }
}
