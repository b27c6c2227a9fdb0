/*
 * Asks whether a question group is relevant and, if it is not, collects a reason before marking it
 * excluded. Two stages are switched by _showReasonForm: first a yes/no prompt, then a reason form
 * with a select of two options, one of which (OtherSentinel) reveals a free-text explanation.
 * Confirm is enabled only while CanConfirm holds. The caller receives Ok(true) for yes, Ok(false)
 * after ConfirmExclusion has set Group.Exclude and Group.Comment, or a cancelled result with Group
 * untouched.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

public class GroupRelevanceDialog : ComponentBase
{
    [Inject] 
    private IStringLocalizer<AppResources> localizer { get; set; } = default!;
    
    /// <summary>
    /// Value of the free-text option; CanConfirm, the explanation-field branch and ConfirmExclusion
    /// all compare against it, and it is never written to Group.Comment itself.
    /// </summary>
    private const string OtherSentinel = "\u0001other";
    private string _customExplanation = "";
    private bool _showReasonForm;
    /// <summary>
    /// Going Back only flips _showReasonForm, so the selection and the explanation survive and
    /// reappear when the form is reopened.
    /// </summary>
    private string? _selectedReason;

    [CascadingParameter] 
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] 
    public LcQuestions Group { get; set; }

    /// <summary>
    /// With the other option chosen, an explanation of only spaces still leaves Confirm disabled;
    /// with the fixed reason chosen, any non-empty value counts; after the select is cleared the
    /// value is null and Confirm is disabled.
    /// </summary>
    private bool CanConfirm => _selectedReason == OtherSentinel
        ? !string.IsNullOrWhiteSpace(_customExplanation)
        : !string.IsNullOrEmpty(_selectedReason);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, Group.Label)));
            title.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
        {
            // Question stage: only the prompt is shown, and the early return keeps the reason
            // controls out of the tree.
            if (!_showReasonForm)
            {
                content.OpenComponent<MudText>(7);
                content.AddComponentParameter(8, "Typo", Typo.body1);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, localizer["IsGroupRelevant"].Value)));
                content.CloseComponent();
                return;
            }

            content.OpenComponent<MudText>(11);
            content.AddComponentParameter(12, "Typo", Typo.body2);
            content.AddComponentParameter(13, "Class", "mb-3");
            content.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, localizer["ExplainExclusion"].Value)));
            content.CloseComponent();

            content.OpenComponent<MudSelect<string>>(17);
            content.AddComponentParameter(18, "Label", localizer["Reason"].Value);
            content.AddComponentParameter(19, "Variant", Variant.Outlined);
            content.AddComponentParameter(20, "Class", "mb-3");
            content.AddComponentParameter(21, "Clearable", true);
            content.AddComponentParameter(22, "Value", _selectedReason);
            // The callback's receiver is this component, so Blazor rerenders after the handler
            // runs, which shows or hides the explanation field and recomputes Confirm's Disabled
            // state.
            content.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _selectedReason = value;
            }));
            content.AddAttribute(24, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<string>>(25);
                // The option's value repeats its visible text: the localized prefix, a space, then
                // the label. For a group labelled Roof, the stored comment is that prefix followed
                // by " Roof".
                items.AddComponentParameter(26, "Value", $"{localizer["ReasonNotIncluded"]} {Group.Label}");
                items.AddAttribute(27, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(28, localizer["ReasonNotIncluded"].Value);
                    text.AddContent(29, " ");
                    text.AddContent(30, Group.Label);
                }));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<string>>(32);
                items.AddComponentParameter(33, "Value", OtherSentinel);
                items.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, localizer["ReasonOther"].Value)));
                items.CloseComponent();
            }));
            content.CloseComponent();

            // Switching away from the other option removes the field but keeps _customExplanation,
            // which ConfirmExclusion then ignores.
            if (_selectedReason == OtherSentinel)
            {
                content.OpenComponent<MudTextField<string>>(36);
                content.AddComponentParameter(37, "Label", localizer["Explanation"].Value);
                content.AddComponentParameter(38, "Lines", 3);
                content.AddComponentParameter(39, "Variant", Variant.Outlined);
                content.AddComponentParameter(40, "Value", _customExplanation);
                content.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    _customExplanation = value;
                }));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(42, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(43);
            actions.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, localizer["Afbryd"].Value)));
            actions.CloseComponent();

            if (!_showReasonForm)
            {
                actions.OpenComponent<MudButton>(47);
                actions.AddComponentParameter(48, "Color", Color.Error);
                actions.AddComponentParameter(49, "Variant", Variant.Outlined);
                // No only switches stages; the rerender that follows replaces the prompt with the
                // reason form and these buttons with Back and Confirm.
                actions.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _showReasonForm = true;
                }));
                actions.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, localizer["No"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(54);
                actions.AddComponentParameter(55, "Color", Color.Success);
                actions.AddComponentParameter(56, "Variant", Variant.Filled);
                actions.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AnswerYes));
                actions.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, localizer["Yes"].Value)));
                actions.CloseComponent();
                return;
            }

            actions.OpenComponent<MudButton>(60);
            actions.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _showReasonForm = false;
            }));
            actions.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, localizer["Back"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(65);
            actions.AddComponentParameter(66, "Color", Color.Primary);
            actions.AddComponentParameter(67, "Variant", Variant.Filled);
            // Recomputed on every render, so it follows each change to the selection or the
            // explanation.
            actions.AddComponentParameter(68, "Disabled", !CanConfirm);
            actions.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmExclusion));
            actions.AddAttribute(70, "ChildContent", (RenderFragment)(text => text.AddContent(71, localizer["Confirm"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closes with Ok(true) and leaves Group unchanged.
    /// </summary>
    private void AnswerYes()
    {
        MudDialog.Close(DialogResult.Ok(true));
    }

    /// <summary>
    /// Confirm's Disabled state is the only guard on the reason; the method itself does not check
    /// CanConfirm.
    /// </summary>
    private void ConfirmExclusion()
    {
        Group.Exclude = true;
        // The free text is stored as typed, without trimming, because CanConfirm only requires
        // some non-whitespace character; otherwise the chosen option's text is stored.
        Group.Comment = _selectedReason == OtherSentinel ? _customExplanation : _selectedReason;
        MudDialog.Close(DialogResult.Ok(false));
    }

    /// <summary>
    /// Leaves Group unchanged whichever stage is showing.
    /// </summary>
    private void Cancel()
    {
        MudDialog.Cancel();
    }
}
