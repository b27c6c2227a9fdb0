/*
 * Renders a MudBlazor dialog whose only content is a NodeChooser tree rooted at Root, and closes
 * the dialog as soon as the chooser reports a selection. The OK result carries the selected node's
 * Code, not the node itself, so callers reading the dialog result receive that value.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace LcComponents
{
    public class NodeChooserDialog : ComponentBase
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

        [Parameter] public LcNode Root { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NodeChooser>(2);
                content.AddComponentParameter(3, "Root", Root);
                content.AddComponentParameter(4, "SelectedNodeChanged",
                    EventCallback.Factory.Create<LcNode>(this, ChooserSelectedNodeChanged));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// This runs from the chooser's SelectedNodeChanged callback, so the first selection ends
        /// the dialog with no separate confirm step.
        /// </summary>
        void ChooserSelectedNodeChanged(LcNode node)
        {
            MudDialog.Close(DialogResult.Ok(node.Code));
        }

        private void Submit()
        {
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }
    }
}
