namespace LcComponents
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using MudBlazor;
    using LcModel;
    using LcServices;
    using Microsoft.AspNetCore.Components;
    using Microsoft.JSInterop;

    public partial class HtmlReport : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), GetComponentHtml));
            __builder.AddContent(2, "Get Component HTML");
            __builder.CloseElement();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.AddMarkupContent(4, "<h3>HtmlReport</h3>\r\n\r\n");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "id", "component-container");
            __builder.OpenComponent<LcComponents.AlternativeCard>(7);
            __builder.AddComponentParameter(8, "Version", (object?)(projectService.Project.Versions.FirstChild));
            __builder.CloseComponent();
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(componentHtml))
            {
                __builder.AddMarkupContent(9, "<h4>Extracted HTML:</h4>\r\n    ");
                __builder.OpenElement(10, "pre");
                __builder.AddContent(11, componentHtml);
                __builder.CloseElement();
                __builder.AddContent(12, (global::Microsoft.AspNetCore.Components.MarkupString)(componentHtml));
            }
        }
    }
}
