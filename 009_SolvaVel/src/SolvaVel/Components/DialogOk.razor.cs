/*
 * Shows a message with a single localized Ok button. ContentText is rendered as plain text, and
 * the button closes the dialog with Ok(true), the only action the rendered dialog offers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;


public class DialogOk : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// A null value renders no text, leaving only the button.
    /// </summary>
    [Parameter] public string? ContentText { get; set; }


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.AddContent(2, ContentText);
        }));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(6, "ChildContent", (RenderFragment)(button =>
            {
                // The localizer resolves this label on each render. A key with no resource entry
                // shows the key name itself.
                button.AddContent(7, localizer["Ok"].Value);
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    //---------------------------

    private void Submit()
    {
        // The result is always Ok(true), because the Ok button is the only action wired into the
        // render tree.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        MudDialog.CancelAll();
    }

    //---------------------------------------------

    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;

}
