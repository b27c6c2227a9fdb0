/*
 * Asks the user to confirm. Body is shown as plain text above localized Cancel and Ok buttons. Ok
 * closes with Ok(true) and Cancel cancels the dialog, so the caller tells the two apart by the
 * result's cancelled state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;


public class DialogConfirm : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] IStringLocalizer<AppResources> localizer { get; set; } = null!;

    /// <summary>
    /// This default is used when the caller passes no Body. The text is added as content, so any
    /// markup in it is shown literally.
    /// </summary>
    [Parameter] public string Body { get; set; } = "Please confirm";


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.AddContent(2, Body);
        }));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(6, "ChildContent", (RenderFragment)(button =>
            {
                // The label is looked up through the localizer on every render. A key with no
                // resource entry shows the key name itself.
                button.AddContent(7, localizer["Cancel"].Value);
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(9);
            actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(11, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(12, localizer["Ok"].Value);
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    //---------------------------

    private void Submit()
    {
        // Ok(true) is the only non-cancelled outcome this dialog produces.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    //---------------------------------------------

    protected override void OnInitialized()
    {

    }

}
