/*
 * Asks the user to confirm a Markdown text. TheMarkDown is rendered by MudMarkdown inside a
 * container capped at 500px that scrolls vertically, so long texts never push the buttons out of
 * view. Ok closes with Ok(true) and Cancel cancels the dialog. Both button labels are fixed
 * English strings and are not localized, unlike DialogConfirm.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class DialogMarkdownConfirm : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// The caller must supply this. It is passed unchanged as MudMarkdown's Value.
    /// </summary>
    [Parameter] public string TheMarkDown { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudContainer>(2);
            // The height cap keeps the action row visible however long the Markdown is.
            content.AddComponentParameter(3, "Style", "max-height: 500px; overflow-y: scroll");
            content.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudMarkdown>(5);
                container.AddComponentParameter(6, "Value", TheMarkDown);
                container.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(7, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(8);
            actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(10, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(11, "Cancel");
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(13);
            actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(15, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(16, "Ok");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    //---------------------------

    private void Submit()
    {
        // The result carries only true, which tells the caller the user accepted.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        // Cancelling leaves the result in its cancelled state, which callers check instead of a
        // data value.
        MudDialog.Cancel();
    }

    //---------------------------------------------

}
