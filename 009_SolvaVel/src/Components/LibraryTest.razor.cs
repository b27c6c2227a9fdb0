/*
 * Renders a page at /librarytest2 that shows the master project's cost breakdown library as a tree
 * table, filtered to one cost data group chosen with a row of buttons. OnInitialized gathers every
 * flattened row and derives the sorted, distinct group names, then selects the first one and calls
 * BuildTree. Each button click sets the selected group and rebuilds the tree. BuildTree computes
 * only the root items. Each item's children are computed during render by GetChildItems, using the
 * same selected group. Rows are drawn as CSS grid cells aligned under a sticky header, and
 * repeated names among sibling rows are hidden.
 */
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static LcComponents.LibraryTest2;

namespace LcComponents;
[Route("/librarytest2")]
public class LibraryTest2 : ComponentBase
{
	/// <summary>
	/// Supplies the MasterProject whose cost breakdowns are read once in OnInitialized.
	/// </summary>
	[Inject] private LcProjectService projectService { get; set; } = null!;

	/// <summary>
	/// The header and the rows use identical six column widths, so each header title sits above the
	/// matching row cell; the header sticks to the top of the scrolling paper.
	/// </summary>
	private const string TreeTableStyle = @"<style>
		.tree-table-row {
			display: grid;
			grid-template-columns: 300px 250px 60px 60px 60px 80px;
			gap: 8px;
			align-items: center;
			overflow: hidden;
		}
		.tree-table-header {
			display: grid;
			grid-template-columns: 300px 250px 60px 60px 60px 80px;
			gap: 8px;
			align-items: center;
			padding-left: 48px;
			background-color: var(--mud-palette-background-grey);
			border-bottom: 1px solid var(--mud-palette-lines-default);
			position: sticky;
			top: 0;
			z-index: 1;
		}
		.mud-treeview {
			overflow-x: hidden;
		}
		.mud-treeview-item-content {
			overflow: hidden;
		}
	</style>";

	/// <summary>
	/// Six titles, one per grid column, in the same order as the cells written by RenderNodeBody.
	/// </summary>
	private static readonly string[] HeaderTitles = { "Navn", "Variant", "Levetid", "Vedl.", "Genop.", "Enhedspris" };

	private IEnumerable<LcNode> libraryNodes = Enumerable.Empty<LcNode>();
	/// <summary>
	/// Flattened rows of every top-level node; the group names and all filtering are derived from
	/// this sequence.
	/// </summary>
	private IEnumerable<LcNode> allLibraryRows = Enumerable.Empty<LcNode>();
	/// <summary>
	/// Root items of the tree; BuildTree replaces the list each time the selected group changes.
	/// </summary>
	private List<TreeItemData<LcNode>> treeItems = new();
	private List<string> costDataGroups = new();
	private string? selectedCostDataGroup;
	/// <summary>
	/// Cleared on every BuildTree and read by IsExpanded, so each rebuild starts with the tree
	/// collapsed.
	/// </summary>
	private HashSet<LcNode> expandedNodes = new();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudStack>(0);
		builder.AddComponentParameter(1, "Spacing", 2);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
		{
			// Regions 3 and 5 give each helper its own sequence-number scope, so the helpers can
			// restart their numbering at 0 without clashing with this method.
			stack.OpenRegion(3);
			RenderGroupButtons(stack);
			stack.CloseRegion();
			stack.AddMarkupContent(4, TreeTableStyle);
			stack.OpenRegion(5);
			RenderTreePaper(stack);
			stack.CloseRegion();
		}));
		builder.CloseComponent();
	}

	private void RenderGroupButtons(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudButtonGroup>(0);
		builder.AddComponentParameter(1, "Variant", Variant.Outlined);
		builder.AddComponentParameter(2, "Size", Size.Small);
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(buttons =>
		{
			foreach (var group in costDataGroups)
			{
				// The selected group's button is drawn filled in the primary color; all other
				// buttons are outlined in the default color.
				var isSelected = selectedCostDataGroup == group;
				buttons.OpenComponent<MudButton>(4);
				buttons.AddComponentParameter(5, "Color", isSelected ? Color.Primary : Color.Default);
				buttons.AddComponentParameter(6, "Variant", isSelected ? Variant.Filled : Variant.Outlined);
				// A foreach variable is fresh on each iteration, so each button's lambda selects
				// its own group.
				buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCostDataGroup(group)));
				buttons.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, group)));
				buttons.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	private void RenderTreePaper(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudPaper>(0);
		builder.AddComponentParameter(1, "Style", "height: calc(100vh - 200px); overflow-y: auto; overflow-x: hidden;");
		builder.AddComponentParameter(2, "Elevation", 0);
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
		{
			paper.OpenElement(4, "div");
			paper.AddAttribute(5, "class", "tree-table-header");
			foreach (var title in HeaderTitles)
			{
				RenderText(paper, 6, Typo.subtitle2, title);
			}
			paper.CloseElement();

			paper.OpenComponent<MudTreeView<LcNode>>(7);
			paper.AddComponentParameter(8, "Items", (IReadOnlyCollection<ITreeItemData<LcNode>>)treeItems);
			paper.AddComponentParameter(9, "Hover", true);
			paper.AddComponentParameter(10, "Dense", true);
			// Each tree item is drawn by RenderTreeItem, which supplies that item's children and
			// so recurses down the tree.
			paper.AddComponentParameter(11, "ItemTemplate", (RenderFragment<ITreeItemData<LcNode>>)(context => item => RenderTreeItem(item, context.Value!)));
			paper.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderTreeItem(RenderTreeBuilder builder, LcNode node)
	{
		builder.OpenComponent<MudTreeViewItem<LcNode>>(0);
		// Children are recomputed on every render of this item, filtered to the currently selected
		// group.
		builder.AddComponentParameter(1, "Items", (IReadOnlyCollection<ITreeItemData<LcNode>>)GetChildItems(node));
		builder.AddComponentParameter(2, "Value", node);
		builder.AddComponentParameter(3, "Text", node.Name);
		builder.AddComponentParameter(4, "Expanded", IsExpanded(node));
		builder.AddComponentParameter(5, "BodyContent", (RenderFragment<MudTreeViewItem<LcNode>>)(_ => body => RenderNodeBody(body, node)));
		builder.CloseComponent();
	}

	private void RenderNodeBody(RenderTreeBuilder builder, LcNode node)
	{
		// A row becomes six grid cells under the header; any other node, such as a group, shows
		// only its name.
		if (node is LcRow row)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tree-table-row");
			RenderText(builder, 2, Typo.body2, row.Name, GetRowNameStyle(row));
			RenderText(builder, 3, Typo.body2, row.Variant);
			RenderText(builder, 4, Typo.body2, row.FirstLifetime);
			RenderText(builder, 5, Typo.body2, row.FirstMaintenance);
			RenderText(builder, 6, Typo.body2, row.FirstRestore);
			RenderText(builder, 7, Typo.body2, row.FirstUnitprice);
			builder.CloseElement();
			return;
		}

		RenderText(builder, 8, Typo.body2, node.Name);
	}

	/// <summary>
	/// The region at the caller's sequence scopes the inner numbers 0 to 3, so this helper can be
	/// called many times within one parent. The Style parameter is set only when a style is given.
	/// </summary>
	private static void RenderText(RenderTreeBuilder builder, int sequence, Typo typo, object? content, string? style = null)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudText>(0);
		builder.AddComponentParameter(1, "Typo", typo);
		if (style is not null)
			builder.AddComponentParameter(2, "Style", style);
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, content)));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	protected override void OnInitialized()
	{
		libraryNodes = projectService.MasterProject.CostDataBreakdowns.Children;
		allLibraryRows = libraryNodes.SelectMany(n => n.FlatRows);

		// Extract cost data groups
		costDataGroups = allLibraryRows
			.Select(n => n.CostDataGroup?.Name)
			.Where(name => !string.IsNullOrEmpty(name))
			.Distinct()
			.OrderBy(name => name)
			.ToList();

		// With no groups, nothing is selected and treeItems stays empty, so only the header shows.
		if (costDataGroups.Any())
		{
			selectedCostDataGroup = costDataGroups.First();
			BuildTree();
		}
	}

	private void SelectCostDataGroup(string groupName)
	{
		selectedCostDataGroup = groupName;
		BuildTree();
	}

	private void BuildTree()
	{
		var filteredRows = allLibraryRows
			.Where(n => n.CostDataGroup?.Name == selectedCostDataGroup);

		var directChildren = new HashSet<LcNode>();
		foreach (var row in filteredRows)
		{
			var directChild = row;
			// Climbs while the parent is a group or a row. A row under G1 under G0, whose parent
			// is some other node, ends at G0; the set keeps each such root once.
			while (directChild.Parent is LcGroup || directChild.Parent is LcRow)
			{
				directChild = (LcNode)directChild.Parent;
			}
			directChildren.Add(directChild);
		}

		// Roots keep the set's enumeration order; unlike the children, they are not sorted.
		treeItems = directChildren
			.Select(node => new TreeItemData<LcNode>
			{
				Value = node,
			})
			.ToList();

		// Start with all collapsed
		expandedNodes.Clear();
	}

	private List<TreeItemData<LcNode>> GetChildItems(LcNode? node)
	{
		// A null node or a node with no children yields an empty list, so the item renders as a
		// leaf.
		if (node?.Children is null || !node.Children.Any())
			return [];

		// Keeps a group or row if it belongs to the selected group itself or any of its flat rows
		// does. Survivors are sorted by name, then by variant, with a missing variant treated as
		// "".
		return node.Children
			.Where(child => child is LcGroup || child is LcRow)
			.Where(child => child.CostDataGroup?.Name == selectedCostDataGroup
				|| child.FlatRows.Any(r => r.CostDataGroup?.Name == selectedCostDataGroup))
			.OrderBy(child => child.Name)
			.ThenBy(child => (child as LcRow)?.Variant ?? "")
			.Select(child => new TreeItemData<LcNode>
			{
				Value = child,
			})
			.ToList();
	}

	private bool IsExpanded(LcNode node)
	{
		return expandedNodes.Contains(node);
	}

	private bool IsFirstInVariantGroup(LcRow row)
	{
		// A row with no parent, or whose parent has no child list, counts as first.
		if (row.Parent?.Children is not { } siblings)
			return true;

		// Among sibling rows sharing this row's name, picks the one with the lowest variant. For
		// siblings Pump/A and Pump/B, only Pump/A is first.
		var firstWithSameName = siblings
			.OfType<LcRow>()
			.Where(r => r.Name == row.Name)
			.OrderBy(r => r.Name)
			.ThenBy(r => r.Variant ?? "")
			.FirstOrDefault();

		return firstWithSameName == row;
	}

	private string GetRowNameStyle(LcRow row)
	{
		if (!IsFirstInVariantGroup(row))
			return "opacity:0%;";
		return "";
	}
}
