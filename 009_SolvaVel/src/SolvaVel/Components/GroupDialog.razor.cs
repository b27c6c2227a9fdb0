/*
 * Shows one group's details in an editable dialog with a help button, a compact results ticker and
 * Cancel/OK actions. On initialization the component subscribes to appState messages, wraps
 * StateHasChanged in a debounced updater and records appState.UndoDepth. Submit and Cancel pass
 * that recorded depth back to appState (BatchUndoSince or RevertUndoSince) before closing, so they
 * rely on OnInitialized having run first. Edits in the embedded GroupDetails raise
 * OnCardValueChanged, which refreshes the ticker and rerenders. Dispose removes the message
 * handler and disposes the updater.
 */
using NorriLor.Ui;
using AlvaNor.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

public class GroupDialog : ComponentBase, IDisposable
{
    private const string HelpIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>";

    /// <summary>
    /// Filled in by the component reference capture while rendering, so it is null until the first
    /// render has completed.
    /// </summary>
    private ResultsTicker resultsTicker;
    private DebouncedStateUpdater _debouncedUpdater;
    /// <summary>
    /// Captured once in OnInitialized; Submit and Cancel both hand it to appState, so each exit
    /// path acts relative to the undo depth at the moment the dialog opened.
    /// </summary>
    private int _undoDepthOnOpen;

    [Inject]
    private HelpState norriLor { get; set; } = default!;

    [Inject]
    private AppState appState { get; set; } = default!;

    [Inject]
    private IAppColorService colorService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; } = default!;

    [Parameter] 
    public LcGroup Group { get; set; }

    [CascadingParameter] 
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public HashSet<LcNode>? TheSelectedItems { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the renderer can match frames between
    /// renders; computing or reusing them would disturb diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "style", "max-height:70vh;overflow:auto;");

            content.OpenComponent<MudToolBar>(5);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudSpacer>(7);
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudIconButton>(9);
                toolbar.AddComponentParameter(10, "Icon", HelpIcon);
                toolbar.AddComponentParameter(11, "Color", Color.Secondary);
                toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    norriLor.OpenTopic("alternative#gruppe-detaljer");
                }));
                toolbar.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<GroupDetails>(14);
            content.AddComponentParameter(15, "Group", (LcNode)Group);
            content.AddComponentParameter(16, "ShowHeader", true);
            // GroupDetails reports value edits through this callback, which routes them to
            // CardValuesChanged.
            content.AddComponentParameter(17, "OnCardValueChanged", EventCallback.Factory.Create(this, CardValuesChanged));
            content.CloseComponent();

            content.CloseElement();

            // Placed after the scrolling div has closed, so the ticker stays visible below the
            // details however far they are scrolled.
            content.OpenComponent<MudPaper>(19);
            content.AddComponentParameter(20, "Elevation", 0);
            content.AddComponentParameter(21, "Class", "pa-2");
            content.AddAttribute(22, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<ResultsTicker>(23);
                paper.AddComponentParameter(24, "FocusResults", Group.Results);
                paper.AddComponentParameter(25, "MaxFields", 3);
                paper.AddComponentReferenceCapture(26, reference => resultsTicker = (ResultsTicker)reference);
                paper.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(27, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(28);
            actions.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, localizer["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(33);
            actions.AddComponentParameter(34, "Color", Color.Primary);
            actions.AddComponentParameter(35, "Variant", Variant.Filled);
            actions.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, localizer["Ok"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The appState call runs before Close, so it has finished by the time the caller receives
    /// Ok(true).
    /// </summary>
    private void Submit()
    {
        appState.BatchUndoSince(_undoDepthOnOpen);
        MudDialog.Close(DialogResult.Ok(true));
    }

    /// <summary>
    /// Calls RevertUndoSince with the same opening depth before cancelling, so the caller sees the
    /// cancelled result only after that call returns.
    /// </summary>
    private void Cancel()
    {
        appState.RevertUndoSince(_undoDepthOnOpen);
        MudDialog.Cancel();
    }

    protected override void OnInitialized()
    {
        // Created before subscribing, so OnAppStateMessage finds it set once messages can arrive.
        _debouncedUpdater = new DebouncedStateUpdater(StateHasChanged, InvokeAsync);
        appState.OnMessage += OnAppStateMessage;
        _undoDepthOnOpen = appState.UndoDepth;
    }

    /// <summary>
    /// Passes 0 to the ticker's OnResultViewTypeChanged and then rerenders; the ?. covers a change
    /// raised before the ticker reference has been captured.
    /// </summary>
    private void CardValuesChanged()
    {
        resultsTicker?.OnResultViewTypeChanged(0);
        StateHasChanged();
    }

    /// <summary>
    /// Every message type other than RequestUpdate is ignored; RequestUpdate goes through the
    /// debounced updater rather than calling StateHasChanged itself.
    /// </summary>
    private void OnAppStateMessage(object sender, AppMessageEventArgs args)
    {
        if (args.Type == AppMessageType.RequestUpdate)
        {
            _debouncedUpdater?.RequestUpdate();
        }
    }

    /// <summary>
    /// appState's event keeps a reference to this handler, so without unsubscribing, messages would
    /// keep reaching the component after it is gone and keep it reachable.
    /// </summary>
    public void Dispose()
    {
        appState.OnMessage -= OnAppStateMessage;
        _debouncedUpdater?.Dispose();
    }
}
