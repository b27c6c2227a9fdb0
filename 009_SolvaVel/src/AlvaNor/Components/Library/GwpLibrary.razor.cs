/*
 * Razor component at /gwplibrary that shows the current project's library and reports node
 * selections to its parent. At initialization it takes the library node from the project service,
 * but only if a project is loaded. MakeTreeItems turns a node's groups into tree items, and
 * NodeSelected passes a chosen node to the parent's callback.
 */
namespace LcComponents;

using AlvaNor.Services;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Markdig;
using Markdig.Syntax;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[Route("/gwplibrary")]
public partial class GwpLibrary : ComponentBase
{
    LcNode GwpSource;
    int _activeTabIndex;
    int ActiveTabIndex
    {
        get
        {
            return _activeTabIndex;
        }
        set
        {
            _activeTabIndex = value;
        }
    }

    [Inject] LcServices.LcProjectService projectService { get; set; }
    [Inject] IStringLocalizer<AppResources> localizer { get; set; }
    [Inject] AppState appState { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }
    [Parameter] public bool DisableInsertButton { get; set; } = true;
    /// <summary>
    /// Groups table rows by each node's Name, with no indentation and no expand or collapse
    /// control.
    /// </summary>
    TableGroupDefinition<LcNode> _groupDefinition = new TableGroupDefinition<LcNode>()
    {
        GroupName = "Name",
        Indentation = false,
        Expandable = false,
        Selector = (e) => e.Name
    };

    [Parameter] public EventCallback<LcNode> OnNodeSelected { get; set; }

    void NodeSelected(LcNode node)
    {
        // Passes the node to the parent's handler; if no handler is bound, InvokeAsync does
        // nothing.
        OnNodeSelected.InvokeAsync(node);
    }

    LcNode SelectedNode { get; set; }
  

    protected override Task OnInitializedAsync()
    {
        // With no project loaded, GwpSource stays null, and MakeTreeItems then reports no context.
        if (!projectService.HasProject)
        {
            return Task.CompletedTask;
        }
        GwpSource = projectService.GwpLibrary;
        return Task.CompletedTask;
    }


    List<TreeItemData<LcNode>> MakeTreeItems(LcNode typecoding)
    {
        if (typecoding == null)
        {
            Console.WriteLine("No context");
            // Null input gives null, not an empty list.
            return null;
        }
        List<TreeItemData<LcNode>> groups = new();
        // Makes one flat item per group, in enumeration order, with no child items.
        foreach (var group in typecoding.Groups)
        {
            groups.Add(new TreeItemData<LcNode> { Value = group });
        }
        return groups;
    }
}
