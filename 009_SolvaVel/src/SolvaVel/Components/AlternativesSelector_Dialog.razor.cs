/*
 * Wraps the AlternativesSelector component in a MudBlazor dialog and hands it the caller's
 * selected set. The dialog returns Ok(true) when Ok is pressed and cancels on Cancel, and it
 * carries no other result.
 */
using System.Collections.Generic;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class AlternativesSelector_Dialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// The caller's own HashSet instance is passed through to the selector. Cancel only closes the
    /// dialog, so any change the selector makes to this set stays in place after Cancel.
    /// </summary>
    [Parameter] public  HashSet<LcNode> TheSelectedItems { get; set; }

    [Inject]
    private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

    /// <summary>
    /// The result carries no data, so the caller must read the outcome from the set it passed in.
    /// </summary>
    void Submit() => MudDialog.Close(DialogResult.Ok(true));
    void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", (DefaultFocus?)DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<AlternativesSelector>(3);
            // The parameter is renamed here: the dialog's TheSelectedItems becomes the selector's
            // SelectedItems.
            contentBuilder.AddComponentParameter(4, "SelectedItems", TheSelectedItems);
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(6);
            actionsBuilder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(9, localizer["Cancel"].Value)));
            actionsBuilder.CloseComponent();
            actionsBuilder.AddMarkupContent(10, "\r\n        ");
            actionsBuilder.OpenComponent<MudButton>(11);
            actionsBuilder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actionsBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(14, localizer["Ok"].Value)));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
} 
