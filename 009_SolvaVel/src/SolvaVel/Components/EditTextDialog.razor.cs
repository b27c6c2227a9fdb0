/*
 * Prompts for a single line of text. A MudTextField inside a HelpBubble starts with CurrentText
 * and writes every change straight back to it. Enter, NumpadEnter or the Ok button close the
 * dialog with the current string as result data. Escape or the Cancel button cancel it. The field
 * reference captured during rendering is used after the first render to select the starting text,
 * so typing replaces it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

public class EditTextDialog : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// This is both the starting value and the working copy. ValueChanged overwrites it, so
    /// TakeAction returns whatever was last typed.
    /// </summary>
    [Parameter] public string CurrentText { get; set; } = null!;

    /// <summary>
    /// The reference capture fills this during rendering, so it is usable only after the first
    /// render. That is why selection happens in OnAfterRenderAsync and not in OnInitialized.
    /// </summary>
    private MudTextField<string> _textField = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<HelpBubble>(3);
            content.AddComponentParameter(4, "Id", "tekst-dialog");
            // The title is a fixed literal and is not localized, unlike the field label.
            content.AddComponentParameter(5, "Title", "Skriv et navn");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(bubble =>
            {
                bubble.OpenComponent<MudTextField<string>>(7);
                // Immediate updates the value on every keystroke rather than on blur. Enter
                // therefore closes with the text as typed, including the last character.
                bubble.AddComponentParameter(8, "Immediate", true);
                bubble.AddComponentParameter(9, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                bubble.AddComponentParameter(10, "Label", localizer["Text"].Value);
                bubble.AddComponentParameter(11, "Variant", Variant.Filled);
                bubble.AddComponentParameter(12, "AutoFocus", true);
                bubble.AddComponentParameter(13, "Style", "width:500px;");
                bubble.AddComponentParameter(14, "Value", CurrentText);
                // The callback assigns the parameter property directly. No re-validation happens,
                // so an empty string is returned as is.
                bubble.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentText = value));
                bubble.AddComponentReferenceCapture(16, component => _textField = (MudTextField<string>)component);
                bubble.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(18);
            actions.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(20, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(21, localizer["Cancel"].Value);
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(23);
            actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TakeAction));
            actions.AddAttribute(25, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(26, localizer["Ok"].Value);
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Selection runs only on the first render, so the re-renders triggered by each keystroke
        // do not reselect the text.
        if (firstRender)
        {
            await _textField.SelectAsync();
        }
    }

    private void OnKeyDown(KeyboardEventArgs args)
    {
        // Keys are compared with the KeyboardEventArgs.Key names. Any other key falls through with
        // no action.
        switch (args.Key)
        {
            case "Enter":
            case "NumpadEnter":
                TakeAction();
                return;
            case "Escape":
                Cancel();
                return;
        }
    }

    private void TakeAction()
    {
        // The result data is the string, so callers read the edited text from the dialog result's
        // Data.
        MudDialog.Close(DialogResult.Ok(CurrentText));
    }

    private void Cancel()
    {
        // Cancel returns no text, and the caller keeps its original value.
        MudDialog.Cancel();
    }

    //--------------------------------------------

    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
}
