/*
 * Shows an alternative version's details in a modal dialog and decides whether the changes made
 * while it was open are kept or thrown away. On creation it records the app state's undo depth. Ok
 * hands that depth to BatchUndoSince and closes with an Ok(true) result. Cancel hands it to
 * RevertUndoSince and cancels the dialog. The content is an AlternativeCard for Version, shown in
 * popup mode under a toolbar with a help button.
 */
using System.Collections.Generic;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class AlternativeDialog : ComponentBase
{
    [Parameter]
    public LcModel.LcVersion Version { get; set; }

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    [Inject] private AlvaNor.Services.AppState appState { get; set; }
    [Inject] private NorriLor.Ui.HelpState norriLor { get; set; }
    [Inject]
    private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

    [Parameter]
    public HashSet<LcNode> TheSelectedItems { get; set; }

    /// <summary>
    /// Undo depth at the moment the dialog was initialized, which marks where this dialog's undo
    /// entries begin. For example, if the depth is 5 on open and three edits raise it to 8, Submit
    /// and Cancel both act only on the entries above 5.
    /// </summary>
    private int _undoDepthOnOpen;

    protected override void OnInitialized()
    {
        // This is captured once, before anything inside the dialog can record undo entries, so
        // earlier history is never included.
        _undoDepthOnOpen = appState.UndoDepth;
    }

    private void Submit()
    {
        // The undo history is settled before the dialog closes, so the caller sees the final state
        // when it receives the result.
        appState.BatchUndoSince(_undoDepthOnOpen);
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        // Reverting before cancelling means the caller never sees the version with the discarded
        // changes still applied.
        appState.RevertUndoSince(_undoDepthOnOpen);
        MudDialog.Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // Focus starts on the first focusable child, which is the help button in the toolbar.
        builder.AddComponentParameter(1, "DefaultFocus", (DefaultFocus?)DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(3, "div");
            contentBuilder.AddAttribute(4, "style");
            contentBuilder.OpenComponent<MudToolBar>(5);
            contentBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(toolBarBuilder =>
            {
                toolBarBuilder.OpenComponent<MudSpacer>(7);
                toolBarBuilder.CloseComponent();
                toolBarBuilder.AddMarkupContent(8, "\n     \n                ");
                toolBarBuilder.OpenComponent<MudIconButton>(9);
                toolBarBuilder.AddComponentParameter(10, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
                toolBarBuilder.AddComponentParameter(11, "Color", Color.Secondary);
                // The help button opens a fixed topic through the injected HelpState and does not
                // touch the undo state.
                toolBarBuilder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => norriLor.OpenTopic("alternative#alternativ-detaljer")));
                toolBarBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
            contentBuilder.AddMarkupContent(13, "\n            \n            ");
            contentBuilder.OpenComponent<AlternativeCard>(14);
            contentBuilder.AddComponentParameter(15, "Version", Version);
            // IsPopup and an elevation of 0 make the card render flat inside the dialog's own
            // surface.
            contentBuilder.AddComponentParameter(16, "IsPopup", true);
            contentBuilder.AddComponentParameter(17, "Elevation", 0);
            contentBuilder.CloseComponent();
            contentBuilder.CloseElement();
        }));
        builder.AddAttribute(18, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(19);
            // Cancel is bound first and Ok second, so Ok appears as the right-hand, filled primary
            // button.
            actionsBuilder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(22, localizer["Cancel"].Value)));
            actionsBuilder.CloseComponent();
            actionsBuilder.AddMarkupContent(23, "\n        ");
            actionsBuilder.OpenComponent<MudButton>(24);
            actionsBuilder.AddComponentParameter(25, "Color", Color.Primary);
            actionsBuilder.AddComponentParameter(26, "Variant", Variant.Filled);
            actionsBuilder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actionsBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(29, localizer["Ok"].Value)));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
