/*
 * Renders a titled, scrollable tree of LcNode values starting from Root and reports the user's
 * selection through SelectedNodeChanged. The tree view gets Root's Groups as its top-level items,
 * and the item template builds each item's children from that node's own Groups on every render.
 * The expanded or collapsed state is stored on each node's IsExpanded, so it lives in the model,
 * not in the view. The render-tree sequence numbers are fixed constants, as Blazor expects, so
 * adding elements means giving them new numbers rather than shifting these.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace LcComponents
{
    public class NodeChooser : ComponentBase
    {
        [Parameter]
        public string? Title { get; set; }


        [Parameter]
        public LcNode? Root { get; set; }
        public LcNode? SelectedNode { get; set; }
        [Parameter] public EventCallback<LcNode?> SelectedNodeChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.AddContent(1, Title);
            builder.CloseElement();
            builder.AddMarkupContent(2, "\r\n\r\n");
            builder.OpenComponent<MudTreeView<LcNode>>(3);
            // A selection in the tree is passed straight to the parent's SelectedNodeChanged
            // callback; this component does not store it in SelectedNode.
            builder.AddComponentParameter(4, "SelectedValueChanged", EventCallback.Factory.Create<LcNode>(this, SelectedNodeChanged));
            builder.AddComponentParameter(5, "Hover", true);
            builder.AddComponentParameter(6, "Dense", true);
            builder.AddComponentParameter(7, "Items", (IReadOnlyCollection<ITreeItemData<LcNode>>?)MakeTreeItems(Root));
            builder.AddComponentParameter(8, "ExpandOnDoubleClick", true);
            builder.AddComponentParameter(9, "Style", "max-height:75vh;overflow-y:scroll;");
            builder.AddAttribute(10, "ItemTemplate", (RenderFragment<ITreeItemData<LcNode>>)(context => itemBuilder =>
            {
                itemBuilder.OpenComponent<MudTreeViewItem<LcNode>>(11);
                itemBuilder.AddComponentParameter(12, "Value", context.Value);
                // Children come from the node's Groups each time the template runs; a node with no
                // Groups gets an empty list.
                itemBuilder.AddComponentParameter(13, "Items", (IReadOnlyCollection<ITreeItemData<LcNode>>?)MakeTreeItems(context.Value));
                itemBuilder.AddComponentParameter(14, "Text", MakeText(context.Value!));
                itemBuilder.AddComponentParameter(15, "Expanded", context.Value!.IsExpanded);
                // Writing the flag back to the node keeps the state of a branch when the tree is
                // rebuilt from the same node objects.
                itemBuilder.AddComponentParameter(16, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => context.Value!.IsExpanded = value));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the code only when it differs from the label: Label "Steel" with Code "S1" gives
        /// "(S1) Steel", while a label and code that are both "S1" give just "S1".
        /// </summary>
        private string MakeText(LcNode node)
        {
            if (node.Label == node.Code)
            {
                return node.Label;
            }
            return "(" + node.Code + ") " + node.Label;
        }

        /// <summary>
        /// Returns null for a null node, so the tree view gets no items; otherwise it returns one
        /// item per entry in Groups, in the same order.
        /// </summary>
        private List<TreeItemData<LcNode>>? MakeTreeItems(LcNode? typecoding)
        {
            if (typecoding == null)
            {
                Console.WriteLine("No context");
                return null;
            }
            List<TreeItemData<LcNode>> items = new();
            foreach (var group in typecoding.Groups)
            {
                items.Add(new TreeItemData<LcNode> { Value = group });
            }
            return items;
        }

    }
}
