/*
 * Toolbar for undo and redo over appState's active memento. Its tooltips reflect whether
 * ActiveMemento can undo or redo, and Ctrl+Z and Ctrl+Y call appState.Undo and appState.Redo.
 * OnInitialized registers the hotkeys and subscribes to the static
 * LccMementoContainer.StateChanged event to trigger re-renders. Dispose releases both, so the two
 * must stay paired.
 */
using AlvaNor.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using SolvaVel.Resources.ResourceFiles;
using Toolbelt.Blazor.HotKeys2;

namespace LcComponents
{
    public partial class UndoRedoBar : IDisposable
    {
        [Inject] 
        AppState appState { get; set; }

        [Inject] 
        private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }

        [Inject] 
        private IStringLocalizer<AppResources> localizer { get; set; }

        [Inject] 
        HotKeys HotKeys { get; set; }

        /// <summary>
        /// Optional state change handler
        /// </summary>
        [Parameter]
        public EventCallback OnStateUpdated { get; set; }
        
        /// <summary>
        /// Rebuild toolbar.
        /// </summary>
        public void ForceUpdate()
        {
            StateHasChanged();
        }

        /// <summary>
        /// For a node memento, appends the localized Add or Delete word chosen by IsNew, then the
        /// node's label; the label is empty when Originator is not an LcNode. Any other memento is
        /// appended in its string form.
        /// </summary>
        private string MakeToolTipBody(string basetext, LccMemento memento)
        {
            if (memento is LccNodeMemento nodeMemento)
            {
                var addOrDelete = nodeMemento.IsNew ? localizer["Add"] : localizer["Delete"];
                return $"{basetext} {addOrDelete} {(nodeMemento.Originator as LcNode)?.Label}";
            }
            return $"{basetext} {memento}";

        }

        private string UndoTooltip
        {
            get
            {
                // A null ActiveMemento is treated like one that cannot undo.
                if (appState.ActiveMemento != null &&
                    appState.ActiveMemento.CanUndo)
                {
                    return tooltipLocalizer["Undo"];
                }
                return tooltipLocalizer["NothingToUndo"];
            }
        }
        private string RedoTooltip
        {
            get
            {
                if (appState.ActiveMemento != null &&
                    appState.ActiveMemento.CanRedo)
                {
                    return tooltipLocalizer["Redo"];
                }
                return tooltipLocalizer["NothingToRedo"];
            }
        }



        private void MementoChangedState(object sender, EventArgs e)
        {
            // InvokeAsync runs the re-render on the component's dispatcher, because the static
            // event may be raised outside it.
            InvokeAsync(StateHasChanged);
        }

        public void KeyboardUndo()
        {
            appState.Undo();
        }

        public void KeyboardRedo()
        {
            appState.Redo();
        }

        HotKeysContext HotKeysContext;
        protected override void OnInitialized()
        {
            // The Exclude flags keep these shortcuts from firing while focus is in a text input,
            // another input or a text area.
            HotKeysContext = this.HotKeys.CreateContext()
                  .Add(ModCode.Ctrl, Code.Z, KeyboardUndo, localizer["Undo"], Exclude.InputText | Exclude.InputNonText | Exclude.TextArea)
                  .Add(ModCode.Ctrl, Code.Y, KeyboardRedo, localizer["Redo"], Exclude.InputText | Exclude.InputNonText | Exclude.TextArea);
            LccMementoContainer.StateChanged += MementoChangedState;
        }

        public void Dispose()
        {
            if (HotKeysContext != null)
                HotKeysContext.Dispose();
            // The event is static, so without this removal it would keep a reference to the
            // disposed component.
            LccMementoContainer.StateChanged -= MementoChangedState;
        }
    }
}
