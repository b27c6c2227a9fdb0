/*
 * Shows the current project's maintenance prerequisite nodes as a responsive grid of editable
 * cards, with the render tree built by hand instead of from markup. OnInitialized reads the root
 * node once from the project service. BuildRenderTree then shows either an info alert or one card
 * per child node, handing each card to RenderCard, which calls RenderCardContent and
 * RenderCardActions. Label, description and unit price edits write straight into the LcNode
 * objects through ValueChanged callbacks. The copy and delete buttons change the parent's child
 * list, using the factory service for copies.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.Extensions.Localization;

namespace LcComponents
{
	[Route("/maintenanceprerequisites")]
	public class MaintenancePrerequisites : ComponentBase
	{
		/// <summary>
		/// Root node whose children become cards; it stays null when no project is loaded.
		/// </summary>
		private LcNode? maintenancePre;

		[Inject]
		private ILcFactoryService factoryService { get; set; } = default!;

		[Inject]
		private LcProjectService projectService { get; set; } = default!;

		[Inject]
		private IStringLocalizer<AppResources> localizer { get; set; } = default!;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// A null root and a root without children both show the alert, and the early return
			// means the grid is only built when there is at least one child.
			if (maintenancePre == null || !maintenancePre.Children.Any())
			{
				builder.OpenComponent<MudAlert>(0);
				builder.AddComponentParameter(1, "Severity", Severity.Info);
				builder.AddComponentParameter(2, "Class", "ma-4");
				builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert =>
				{
					alert.AddContent(4, localizer["NoMaintenancePrerequisites"].Value);
				}));
				builder.CloseComponent();
				return;
			}

			builder.OpenComponent<MudGrid>(5);
			builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
			{
				// The same sequence numbers repeat for every child and no key is set, so Blazor's
				// diff matches cards by position; after a delete, the following cards are reused
				// for the shifted nodes.
				foreach (LcNode item in maintenancePre!.Children)
				{
					grid.OpenComponent<MudItem>(7);
					// MudGrid uses 12 columns, so these spans give one card per row on xs and sm,
					// two on md (12 / 6), three on lg (12 / 4) and six on xl (12 / 2).
					grid.AddComponentParameter(8, "xs", 12);
					grid.AddComponentParameter(9, "sm", 12);
					grid.AddComponentParameter(10, "md", 6);
					grid.AddComponentParameter(11, "lg", 4);
					grid.AddComponentParameter(12, "xl", 2);
					grid.AddAttribute(13, "ChildContent", (RenderFragment)(cell => RenderCard(cell, item)));
					grid.CloseComponent();
				}
			}));
			builder.CloseComponent();
		}

		private void RenderCard(RenderTreeBuilder builder, LcNode item)
		{
			builder.OpenComponent<HelpBubble>(14);
			builder.AddComponentParameter(15, "Id", "vedligeholdskort");
			builder.AddComponentParameter(16, "Title", "Vedligeholdstype");
			builder.AddAttribute(17, "ChildContent", (RenderFragment)(bubble =>
			{
				bubble.OpenComponent<MudCard>(18);
				bubble.AddComponentParameter(19, "Style", "height:100%;");
				bubble.AddAttribute(20, "ChildContent", (RenderFragment)(card =>
				{
					card.OpenComponent<MudCardHeader>(21);
					card.AddAttribute(22, "ChildContent", (RenderFragment)(header =>
					{
						header.OpenComponent<MudTextField<string>>(23);
						// Read-only whenever Locked has any value, whatever that value is.
						header.AddComponentParameter(24, "ReadOnly", item.Locked.HasValue);
						header.AddComponentParameter(25, "Style", "font-size: 1.5rem; font-weight: 400;");
						header.AddComponentParameter(26, "Value", item.Label);
						// Only changes the node in memory; nothing in this component saves the
						// edited label.
						header.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Label = value));
						header.CloseComponent();
					}));
					card.CloseComponent();

					card.OpenComponent<MudCardContent>(29);
					card.AddAttribute(30, "ChildContent", (RenderFragment)(content => RenderCardContent(content, item)));
					card.CloseComponent();

					card.OpenComponent<MudCardActions>(64);
					card.AddAttribute(65, "ChildContent", (RenderFragment)(actions => RenderCardActions(actions, item)));
					card.CloseComponent();
				}));
				bubble.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void RenderCardContent(RenderTreeBuilder builder, LcNode item)
		{
			builder.OpenComponent<MudTextField<string>>(31);
			builder.AddComponentParameter(32, "ReadOnly", item.Locked.HasValue);
			builder.AddComponentParameter(33, "Lines", 7);
			builder.AddComponentParameter(34, "MaxLines", 20);
			builder.AddComponentParameter(35, "AutoGrow", true);
			builder.AddComponentParameter(36, "Label", localizer["Description"].Value);
			builder.AddComponentParameter(37, "Variant", Variant.Outlined);
			builder.AddComponentParameter(38, "Margin", Margin.Dense);
			builder.AddComponentParameter(39, "InputStyle", "overflow:hidden;");
			builder.AddComponentParameter(40, "Value", item.Description);
			builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Description = value));
			builder.CloseComponent();

			builder.OpenComponent<MudText>(43);
			builder.AddComponentParameter(44, "Class", "mt-4");
			builder.AddComponentParameter(45, "Typo", Typo.subtitle1);
			builder.AddAttribute(46, "ChildContent", (RenderFragment)(text =>
			{
				text.AddContent(47, localizer["Unitprice"].Value);
			}));
			builder.CloseComponent();

			builder.OpenComponent<HelpBubble>(49);
			builder.AddComponentParameter(50, "Id", "vedligehold-enhedspriser");
			builder.AddComponentParameter(51, "Title", "Enhedspriser");
			builder.AddAttribute(52, "ChildContent", (RenderFragment)(bubble =>
			{
				bubble.OpenComponent<MudStack>(53);
				bubble.AddComponentParameter(54, "Row", true);
				bubble.AddComponentParameter(55, "Class", "mt-4");
				bubble.AddAttribute(56, "ChildContent", (RenderFragment)(stack =>
				{
					// One numeric field per sub-node. Unit prices stay editable even when the
					// parent item is locked, because ReadOnly is fixed to false.
					foreach (LcNode subitem in item.Children)
					{
						stack.OpenComponent<LccNumericField<decimal?>>(57);
						stack.AddComponentParameter(58, "Label", subitem.Label);
						stack.AddComponentParameter(59, "ReadOnly", false);
						stack.AddComponentParameter(60, "Immediate", true);
						stack.AddComponentParameter(61, "Value", subitem.Unitprice);
						// Each lambda captures its own loop variable, so every field writes back
						// to its own sub-node.
						stack.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => subitem.Unitprice = value));
						stack.CloseComponent();
					}
				}));
				bubble.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void RenderCardActions(RenderTreeBuilder builder, LcNode item)
		{
			builder.OpenComponent<HelpBubble>(66);
			builder.AddComponentParameter(67, "Id", "vedligehold-handlinger");
			builder.AddComponentParameter(68, "Title", "Kopiér og slet");
			builder.AddAttribute(69, "ChildContent", (RenderFragment)(bubble =>
			{
				bubble.OpenComponent<MudIconButton>(70);
				bubble.AddComponentParameter(71, "Icon", Icons.Material.Filled.ContentCopy);
				bubble.AddComponentParameter(72, "Color", Color.Default);
				// EventCallback.Factory.Create with this as receiver re-renders the component
				// after the handler runs, so the new card shows up without an explicit
				// StateHasChanged. Copy stays enabled for locked items, while delete below is
				// disabled for them.
				bubble.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloneItem(item)));
				bubble.CloseComponent();

				bubble.OpenComponent<MudIconButton>(75);
				bubble.AddComponentParameter(76, "Disabled", item.Locked.HasValue);
				bubble.AddComponentParameter(77, "Icon", Icons.Material.Filled.Delete);
				bubble.AddComponentParameter(78, "Color", Color.Default);
				bubble.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(item)));
				bubble.CloseComponent();
			}));
			builder.CloseComponent();
		}

		protected override void OnInitialized()
		{
			// Read only once, so a project loaded or swapped later is not picked up until the
			// component is created again.
			maintenancePre = projectService.Project?.MaintenancePrerequisites;
		}

		/// <summary>
		/// Strips digits from the source label before making it unique among its siblings. For
		/// example, "Pump 2" becomes "Pump " and then "Pump", which MakeLabelUnique adjusts. A
		/// label of only digits, such as "123", ends up empty and falls back to the original "123".
		/// Both this method and DeleteItem assume the item has a parent.
		/// </summary>
		private void CloneItem(LcNode item)
		{
			LcNode _item = factoryService.Clone(item);
			string label = new(item.Label.Where(c => !char.IsDigit(c)).ToArray());
			label = label.Trim();
			if (string.IsNullOrEmpty(label))
				label = item.Label;
			_item.Label = LcNode.MakeLabelUnique(item.Parent!, _item, label);
			// The clone is added under the same parent as the source item.
			item.Parent!.AddChild(_item, -1);
		}

		private void DeleteItem(LcNode item)
		{
			// Removes the card's node from its parent; the re-render after the callback drops the
			// card.
			item.Parent!.DeleteChild(item, true);
		}
	}
}
