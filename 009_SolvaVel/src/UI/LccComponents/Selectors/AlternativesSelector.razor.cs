/*
 * Lets the user pick which project versions to include, shown as a multi-select MudTable over the
 * project's version children. On initialization the passed-in SelectedItems set is seeded with
 * every active version that is not excluded, so the table opens with the current inclusion ticked.
 * Selection changes from the table replace the SelectedItems reference. The SelectedVersions
 * property is where Exclude flags on the versions are written and OnSelectionChanged is raised.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents;

public class AlternativesSelector : ComponentBase
{
    [Parameter]
    public EventCallback OnSelectionChanged { get; set; }
    [Inject]
    private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }
    [Inject]
    private AppState appState { get; set; }
    [Inject]
    private LcProjectService projectService { get; set; }
    [Parameter]
    public HashSet<LcNode> SelectedItems { get; set; }
    /// <summary>
    /// The parent must supply SelectedItems non-null, since items are added to it directly. Being a
    /// HashSet, it does not add a version twice. The foreach casts each entry of ActiveVersions to
    /// LcVersion.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        foreach (LcVersion item in projectService.Project.ActiveVersions)
        {
            if (!item.Exclude)
            {
                SelectedItems.Add(item);
            }
        }
        await base.OnInitializedAsync();
    }
    /// <summary>
    /// Returns the same localized caption, with two leading spaces, whatever list is passed.
    /// </summary>
    private string MultiText(List<string> li)
    {
        var text = $"  {localizer["SelectAlternativesForReportsAndGraphs"]}";
        return text;
    }

    /// <summary>
    /// The getter reads ActiveVersions. The setter marks every version child excluded unless it is
    /// in the given set, then raises OnSelectionChanged without awaiting it. For example, versions
    /// {A,B,C} with value {B} leave only B included.
    /// </summary>
    private IEnumerable<LcNode> SelectedVersions
    {
        get => projectService.Project.ActiveVersions;
        set
        {
            foreach (LcNode item in projectService.Project.Versions.Children)
            {
                item.Exclude = !value.Contains(item);
            }
            OnSelectionChanged.InvokeAsync();           
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(containerBuilder =>
        {
            containerBuilder.OpenComponent<MudText>(2);
            containerBuilder.AddComponentParameter(3, "Class", "ma-2");
            containerBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(5, (string)tooltipLocalizer["ChooseAlternativesToInclude"])));
            containerBuilder.CloseComponent();

            containerBuilder.OpenComponent<MudTable<LcNode>>(7);
            containerBuilder.AddComponentParameter(8, "Items", projectService.Project.Versions.Children);
            containerBuilder.AddComponentParameter(9, "MultiSelection", true);
            containerBuilder.AddComponentParameter(10, "Hover", true);
            containerBuilder.AddComponentParameter(11, "SelectOnRowClick", true);
            containerBuilder.AddComponentParameter(12, "Style", "overflow:scroll; max-height:80vh;");
            containerBuilder.AddComponentParameter(13, "SelectedItems", SelectedItems);
            // MudTable's new selection set replaces SelectedItems wholesale, and no Exclude flag
            // changes at this point.
            containerBuilder.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<LcNode>>(this, selection => SelectedItems = selection));
            containerBuilder.AddAttribute(15, "HeaderContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudTh>(16);
                headerBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(18, (string)localizer["Name"])));
                headerBuilder.CloseComponent();
            }));
            containerBuilder.AddAttribute(19, "RowTemplate", (RenderFragment<LcNode>)(context => rowBuilder =>
            {
                rowBuilder.OpenComponent<MudTd>(20);
                rowBuilder.AddComponentParameter(21, "DataLabel", "Sign");
                rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(23, context.Label)));
                rowBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
