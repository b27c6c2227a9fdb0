/*
 * Shows the systems of the loaded project as a responsive grid of cards, each holding a tree of
 * that system's nodes. BuildRenderTree first checks projectService.HasProject, and without a
 * project it renders only a localized info alert. Otherwise it walks
 * projectService.Project.Systems.Children and gives each system a card titled with its label and
 * containing a tree view. MakeTreeItems builds one level of tree items at a time: the tree gets
 * the system's direct children, and the item template calls it again for each node it renders.
 * Deeper levels are therefore built as the tree renders them, not all up front.
 */
using SolvaVel.Resources.ResourceFiles;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MudBlazor.Extensions;
using MudBlazor.Utilities;
using Svg;
namespace LcComponents;



[Route("/systems")]
public class Systems : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Checking here keeps the code below from reading projectService.Project when no project
        // is loaded.
        if (!projectService.HasProject)
        {
            __builder.OpenComponent<MudBlazor.MudAlert>(0);
            __builder.AddComponentParameter(1, "Severity", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Info));
            __builder.AddComponentParameter(2, "Class", (object) "ma-4");
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder2) => {
                __builder2.AddContent(4, localizer["NoProjectLoaded"]);
            }));
            __builder.CloseComponent();
            // Returning ends the render, so the grid is never built without a project.
            return;
        }

        __builder.OpenComponent<MudBlazor.MudGrid>(5);
        __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder2) => {
            __builder2.OpenComponent<MudBlazor.MudGrid>(7);
            // Spacing 1 sets tight gaps between the cards in the inner grid.
            __builder2.AddComponentParameter(8, "Spacing", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(1));
            __builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder3) => {
                // One grid item and one card per top-level system, in the order Children yields
                // them.
                foreach (var system in projectService.Project.Systems.Children)
                {
                    __builder3.OpenComponent<MudBlazor.MudItem>(10);
                    // On MudBlazor's 12-column grid, lg 4, md 6 and xs 12 give three cards per row
                    // on large screens, two on medium screens and one on extra-small screens.
                    __builder3.AddComponentParameter(11, "lg", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                    __builder3.AddComponentParameter(12, "md", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(6));
                    __builder3.AddComponentParameter(13, "xs", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                    __builder3.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder4) => {
                        __builder4.OpenComponent<MudBlazor.MudCard>(15);
                        __builder4.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder5) => {
                            __builder5.OpenComponent<MudBlazor.MudCardHeader>(17);
                            __builder5.AddAttribute(18, "CardHeaderContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder6) => {
                                __builder6.OpenComponent<MudBlazor.MudText>(19);
                                __builder6.AddComponentParameter(20, "Typo", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h3));
                                __builder6.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder7) => {
                                    __builder7.AddContent(22, system.Label);
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                            // Keeps the literal whitespace between the card header and the card
                            // content in the output.
                            __builder5.AddMarkupContent(23, "\r\n                    ");
                            __builder5.OpenComponent<MudBlazor.MudCardContent>(24);
                            __builder5.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder6) => {
                                __builder6.OpenComponent<MudBlazor.MudTreeView<LcModel.LcNode>>(26);
                                __builder6.AddComponentParameter(27, "Hover", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                __builder6.AddComponentParameter(28, "Dense", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                // Only the system's direct children become root items; their own
                                // children come from the item template.
                                __builder6.AddComponentParameter(29, "Items", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyCollection<MudBlazor.ITreeItemData<LcModel.LcNode>>>((System.Collections.Generic.IReadOnlyCollection<MudBlazor.ITreeItemData<LcModel.LcNode>>)MakeTreeItems(system)));
                                // Lets a double-click on a node expand it.
                                __builder6.AddComponentParameter(30, "ExpandOnDoubleClick", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                // Runs for every tree item rendered; context.Value is the node
                                // that item wraps.
                                __builder6.AddAttribute(31, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.ITreeItemData<LcModel.LcNode>>)((context) => (__builder7) => {
                                    __builder7.OpenComponent<MudBlazor.MudTreeViewItem<LcModel.LcNode>>(32);
                                    __builder7.AddComponentParameter(33, "Value", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<LcModel.LcNode>(context.Value));
                                    // Calling MakeTreeItems again for each node supplies that
                                    // node's children, so a node without children gets an empty
                                    // list.
                                    __builder7.AddComponentParameter(34, "Items", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyCollection<MudBlazor.ITreeItemData<LcModel.LcNode>>>((System.Collections.Generic.IReadOnlyCollection<MudBlazor.ITreeItemData<LcModel.LcNode>>)MakeTreeItems(context.Value)));
                                    __builder7.AddComponentParameter(35, "Text", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.Value.Label));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();

          
    }

     /// <summary>
     /// Wraps each direct child of root in a TreeItemData that sets only Value, so the item's text
     /// is filled in by the template. Returns null for a null root and an empty list for a root
     /// without children; a system with three children, for example, yields three items.
     /// </summary>
     private List<TreeItemData<LcModel.LcNode?>>? MakeTreeItems(LcModel.LcNode? root)
    {
        if (root == null) return null;

        var items = new List<TreeItemData<LcModel.LcNode?>>();
        foreach (var child in root.Children)
        {
            items.Add(new TreeItemData<LcModel.LcNode?> { Value = child });
        }

        return items;    
    }

    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private AlvaNor.Services.AppState appState { get; set; } = null!;
    /// <summary>
    /// Supplies HasProject and Project, which are read on each render, so the page shows whatever
    /// project this service holds at render time.
    /// </summary>
    [Inject] private LcProjectService projectService { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;

 
}
