/*
 * Dialog for editing one LcNode row, passed in as TheRow. On open it subscribes to appState
 * messages and records appState's current undo depth. Submit and Cancel each hand that depth back
 * to appState, so the undo handling covers only the steps made while the dialog was open.
 * RequestUpdate messages are routed through a debounced updater that re-renders the dialog.
 * Dispose removes the subscription and disposes the updater.
 */
using AlvaNor.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using NorriLor.Ui;
using Microsoft.Extensions.Localization;
using MudBlazor;


namespace LcComponents
{

    public partial class RowDetailsDialog : ComponentBase, IDisposable
    {
        ResultsTicker? resultsTicker;
        RowCards? rowCards;

        /// <summary>
        /// Set once in OnInitialized. Both Submit and Cancel pass it to appState as the starting
        /// point.
        /// </summary>
        private int _undoDepthOnOpen;

        [Inject]
        IStringLocalizer<SolvaVel.Resources.ResourceFiles.TooltipResources> tooltipLocalizer { get; set; } = default!;

        [Inject]
        ConverterService converters { get; set; } = default!;

        [Inject]
        private HelpState norriLor { get; set; } = default!;

        [Inject]
        private AppState appState { get; set; } = default!;

        [Inject]
        IAppColorService colorService { get; set; } = null!;

        [Inject]
        private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = default!;

        private void ShowHelp(string card)
            => norriLor.OpenTopic("alternative-group-row#" + card);

        /// <summary>
        /// Mudblazor creates this when it creates the element. You may not create it.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        [Parameter]
        public LcNode TheRow { get; set; }

        void Submit()
        {
            appState.BatchUndoSince(_undoDepthOnOpen);
            MudDialog!.Close(DialogResult.Ok(true));
        }

        void Cancel()
        {
            // Hands appState the same depth as Submit but calls the revert method, then cancels
            // the dialog.
            appState.RevertUndoSince(_undoDepthOnOpen);
            MudDialog!.Cancel();
        }

        private void ResetLabel()
        {
            // A null label, followed by a ticker nudge so the results view re-renders.
            TheRow.Label = null;
            CardValuesChanged();
        }

        private void OnKeyUp(KeyboardEventArgs args)
        {
            switch (args.Key)
            {
                // Both the main and the keypad Enter submit. Any key not listed falls through and
                // does nothing.
                case "Enter": case "NumpadEnter":
                    Submit();
                    break;
                case "Escape":
                    Cancel();
                    break;
            }
        }

        private DebouncedStateUpdater? _debouncedUpdater;

        protected override void OnInitialized()
        {
            // Gets StateHasChanged and InvokeAsync so re-renders can be run on the component's
            // dispatcher.
            _debouncedUpdater = new DebouncedStateUpdater(StateHasChanged, InvokeAsync);
            appState.OnMessage += OnAppStateMessage;
            // Recorded when the dialog opens, so later edits count above this depth.
            _undoDepthOnOpen = appState.UndoDepth;
        }

        void CardValuesChanged()
        {
            // The ticker reference is null until the first render assigns it, so the
            // null-conditional skips the call before then.
            resultsTicker?.OnResultViewTypeChanged(0);
        }

        private void OnAppStateMessage(object? sender, AppMessageEventArgs args)
        {
            if (args.Type == AppMessageType.RequestUpdate)
            {
                _debouncedUpdater?.RequestUpdate();
            }
        }

        public void Dispose()
        {
            // The event holds a reference to this dialog. Without removing the handler, appState
            // messages would keep reaching a disposed component.
            appState.OnMessage -= OnAppStateMessage;
            _debouncedUpdater?.Dispose();
        }
    }
}
