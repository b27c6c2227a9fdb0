/*
 * Renders the GWP card. When the node has an included module, a "BasedOn : <label>" line shows the
 * label of that module's parent. After it, LcaModules lists the node's excluded modules sorted by
 * Code. The class also carries a CSV row shape and a helper that picks a module name from several
 * possible name headers.
 */
using Csv;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class RowCardGwp : ComponentBase
{

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public LcNode Node { get; set; }

    
    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private LcProjectService projectService { get; set; }

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }

    
    /// <summary>
    /// Shape of one CSV module row: an identifier, a display name and a GWP value.
    /// </summary>
    public class CsvModule
    {
        public string UUID { get; set; }
        public string Name { get; set; }
        public double GWP { get; set; }
    }

    /// <summary>
    /// Headers are tried in this order, so a plain "Name" column takes priority over the
    /// language-specific ones.
    /// </summary>
    private static string[] LookForNames = new[] { "Name", "Name (da)", "Name (en)", "Name (se)" };
    
    /// <summary>
    /// Returns the value of the first header in LookForNames that is non-empty. For example, an
    /// empty "Name" with "Name (da)" = "Beton" returns "Beton"; if all are empty, it returns "".
    /// </summary>
    private static string ResolveCsvName(ICsvLine line)
    {
        foreach (var header in RowCardGwp.LookForNames)
        {
            var value = line[header];
            if (!string.IsNullOrEmpty(value)) return value;
        }
        return "";
    }
    
    private void UpdateModules()
    {
        var modules = projectService.SelectedRow.Flats;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "Class", "mt-4 mb-4");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(container =>
        {
            // Takes the first LcModule flat with Exclude false. If there is none, the container
            // renders with no content.
            var mod = Node.Flats.Where(f => f is LcModule && !f.Exclude).FirstOrDefault();
            if (mod != null)
            {
                container.OpenComponent<MudStack>(3);
                container.AddComponentParameter(4, "Row", true);
                container.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(6);
                    stack.AddComponentParameter(7, "Typo", Typo.body1);
                    stack.AddComponentParameter(8, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(9, (string)localizer["BasedOn"]);
                        text.AddContent(10, " : ");
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(11);
                    stack.AddComponentParameter(12, "Typo", Typo.body1);
                    stack.AddComponentParameter(13, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(14, mod.Parent?.Label)));
                    stack.CloseComponent();
                }));
                container.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<LcaModules>(15);
        // This list keeps the LcModule flats whose Exclude is true, sorted by Code. ShowNames is
        // not passed, unlike in RowCardDetailTemplate.
        builder.AddComponentParameter(16, "Modules", (IEnumerable<LcNode>)Node.Flats.Where(f => f is LcModule && f.Exclude).OrderBy(m => m.Code));
        builder.AddComponentParameter(17, "ReadOnly", ReadOnly);
        builder.CloseComponent();
    }
    
}
