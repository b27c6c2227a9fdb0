/*
 * Lets the user reorder a list of sibling tree nodes, either by dragging an item or by sorting on
 * one of several columns, and then writes that order into the parent node. The drag handler and
 * all the sort methods rearrange the same Nodes list in place. They share the current sort column
 * and direction, which GetSortIcon reads to mark the active column. Submit rebuilds the parent's
 * children from the list inside a memento batch and closes the dialog, while Cancel closes it
 * without calling ImplementOrdering.
 */
using Humanizer;
using SolvaVel.Resources.ResourceFiles;
using AlvaNor.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents
{



    public partial class NodeOrderDialog : ComponentBase
    {
        private enum SortOption
        {
            None,
            Alphabetically,
            ByNetPresentValue,
            ByCode,
            BySum,
            ByAmount,
            ByUnitPrice
        }

        /// <summary>
        /// Records which column produced the current order; None means the order came from dragging
        /// or has not been sorted yet.
        /// </summary>
        private SortOption currentSortOption = SortOption.None;
        private bool sortDirectionAscending = true;

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        [Parameter] public List<LcNode> Nodes { get; set; }
        [Inject] private AppState appState { get; set; }
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
        [Parameter] public bool SimpleModeOnly { get; set; }

        /// <summary>
        /// Returns null for every column except the active one, so at most one column shows an
        /// icon, and its markup depends only on the direction flag.
        /// </summary>
        private string GetSortIcon(SortOption option)
        {
            if (currentSortOption != option)
                return null;

            return sortDirectionAscending
                ? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>"
                : "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>";
        }

        /// <summary>
        /// Handles a drag from OldIndex to NewIndex, where NewIndex is a position in the list after
        /// the item has been removed.
        /// </summary>
        private async void SortList((int OldIndex, int NewIndex) indices)
        {
            var (oldIndex, newIndex) = indices;

            var item = Nodes[oldIndex];
            Nodes.RemoveAt(oldIndex);

            // An index at or past the shortened list's end appends. For example, moving index 1 of
            // five nodes to index 4 leaves four nodes after removal, so 4 < 4 fails and the item
            // goes last.
            if (newIndex < Nodes.Count)
            {
                Nodes.Insert(newIndex, item);
            }
            else
            {
                Nodes.Add(item);
            }

            // A manual move breaks any column order, so the next column click starts over with
            // that column's default direction.
            currentSortOption = SortOption.None;
            StateHasChanged();
        }

        private void SortAlphabetically()
        {
            // Clicking the active column flips the direction. Clicking a new column starts text
            // columns ascending and numeric columns descending.
            if (currentSortOption == SortOption.Alphabetically)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.Alphabetically;
                sortDirectionAscending = true;
            }

            // Null labels sort as empty strings, so they come first when ascending and last when
            // descending.
            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => n.Label ?? string.Empty).ToList()
                : Nodes.OrderByDescending(n => n.Label ?? string.Empty).ToList();

            UpdateNodeList(sortedNodes);
        }

        private void SortByNetPresentValue()
        {
            if (currentSortOption == SortOption.ByNetPresentValue)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.ByNetPresentValue;
                sortDirectionAscending = false;
            }

            // Nodes without results or LCC postings sort as zero.
            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => n.Results?.PostingsLcc?.NetPresentValue ?? 0).ToList()
                : Nodes.OrderByDescending(n => n.Results?.PostingsLcc?.NetPresentValue ?? 0).ToList();

            UpdateNodeList(sortedNodes);
        }

        private void SortByCode()
        {
            if (currentSortOption == SortOption.ByCode)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.ByCode;
                sortDirectionAscending = true;
            }

            // The first key puts nodes with a code ahead of those without, since false orders
            // before true. Only the second key is reversed, so nodes without a code stay at the
            // end in both directions.
            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => string.IsNullOrEmpty(n.Code))
                      .ThenBy(n => n.Code ?? string.Empty)
                      .ToList()
                : Nodes.OrderBy(n => string.IsNullOrEmpty(n.Code))
                      .ThenByDescending(n => n.Code ?? string.Empty)
                      .ToList();

            UpdateNodeList(sortedNodes);
        }

        private void SortBySum()
        {
            if (currentSortOption == SortOption.BySum)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.BySum;
                sortDirectionAscending = false;
            }

            // Sum, Amount and UnitPrice are read from the first child only, and a missing first
            // child counts as zero.
            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => n.FirstChild?.Sum ?? 0).ToList()
                : Nodes.OrderByDescending(n => n.FirstChild?.Sum ?? 0).ToList();

            UpdateNodeList(sortedNodes);
        }

        private void SortByAmount()
        {
            if (currentSortOption == SortOption.ByAmount)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.ByAmount;
                sortDirectionAscending = false;
            }

            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => n.FirstChild?.Amount ?? 0).ToList()
                : Nodes.OrderByDescending(n => n.FirstChild?.Amount ?? 0).ToList();

            UpdateNodeList(sortedNodes);
        }

        private void SortByUnitPrice()
        {
            if (currentSortOption == SortOption.ByUnitPrice)
                sortDirectionAscending = !sortDirectionAscending;
            else
            {
                currentSortOption = SortOption.ByUnitPrice;
                sortDirectionAscending = false;
            }

            var sortedNodes = sortDirectionAscending
                ? Nodes.OrderBy(n => n.FirstChild?.Unitprice ?? 0).ToList()
                : Nodes.OrderByDescending(n => n.FirstChild?.Unitprice ?? 0).ToList();

            UpdateNodeList(sortedNodes);
        }

        /// <summary>
        /// Refills the existing list instead of assigning a new one, so the list object passed in
        /// as Nodes shows the new order. The sorted copy must already be materialised with ToList
        /// before Clear, or it would enumerate an emptied source.
        /// </summary>
        private void UpdateNodeList(List<LcNode> sortedNodes)
        {
            Nodes.Clear();

            foreach (var node in sortedNodes)
            {
                Nodes.Add(node);
            }

            StateHasChanged();
        }


        void Submit()
        {
            // The deletes and re-adds in ImplementOrdering are grouped between BeginBatch and
            // EndBatch, and the dialog closes with Ok(true) only after the batch ends.
            appState.ActiveMemento.BeginBatch();
            ImplementOrdering();
            appState.ActiveMemento.EndBatch();
            MudDialog.Close(DialogResult.Ok(true));
        }

        void Cancel() => MudDialog.Cancel();

        void ImplementOrdering()
        {
            // Gå ut fra at alle Nodes har samme parent
            var parent = Nodes.FirstOrDefault()?.Parent;
            // An empty list or a parentless first node leaves the tree unchanged.
            if (null == parent)
                return;

            // Lag et oppslagstabell for hver LcNodes childindex i gammel parent
            var oldOrdering = parent.Children
                .Select((child, index) => new { Child = child, Index = index })
                .ToDictionary(x => x.Child, x => x.Index);

            // Lag en kopi av Nodes lista, da denne refererer direkte til 
            // treet som vil bli endret i neste steg, som igjen endrer listen
            var oldNodes = new List<LcNode>(Nodes);

            // Every listed node is removed from the parent first, so the re-adds below do not meet
            // nodes still at their old positions.
            foreach (var child in oldNodes)
                parent.DeleteChild(child, false);

            for (int i = 0; i < oldNodes.Count; i++)
            {
                var child = oldNodes[i];

                // Adding each node at index i rebuilds the dialog's order from position 0 upward.
                parent.AddChild(child, i);
            };
        }
    }
}
