/*
 * Renders a full-width text button showing Filename. A click sends Filename to the parent through
 * OnFileSelected.
 */
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class FileCard:ComponentBase
{
    [Parameter] public EventCallback<string> OnFileSelected { get; set; }
    [Parameter] public string Filename { get; set; }
    [Parameter] public string Date { get; set; }


    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "InnerPadding", "false");
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FileSelected));
        builder.AddComponentParameter(4, "Class", "rounded");
        // MudBlazor buttons uppercase their text by default; turning the transform off shows the
        // file name in its own casing.
        builder.AddComponentParameter(5, "Style", "text-transform: none; width:100%;");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(7);
            content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, Filename)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void FileSelected()
    {
        // The parent receives the file name itself, not an index or path.
        OnFileSelected.InvokeAsync(Filename);
    }
}
