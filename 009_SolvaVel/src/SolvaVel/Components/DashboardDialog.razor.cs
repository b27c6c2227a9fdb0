/*
 * Builds a dashboard SVG in two stages and shows it in a dialog. OnInitializedAsync turns catalog
 * views into chart harvest requests. With no Version it adds two requests, "npv" and "gwp", each
 * 1120×256. With a Version it adds one "stacked" request, 1220×512, for that version. While _svg
 * is null, the render shows a spinner and mounts a HiddenChartHarvester with those requests. Its
 * Harvested callback hands OnHarvested a map from request key to picture, which feeds the
 * dashboard service. Once _svg is set, the next render replaces the spinner and harvester with
 * SvgWithToolbar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorriLor.Ui;
using AlvaNor.Services;
using SolvaVel.Services;
using LcModel;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// A dialog showing a dashboard composed from chart views. With a
/// <see cref="Version"/> set it shows that version alone; without one it shows
/// the project's costs and emissions comparison.
/// </summary>
public class DashboardDialog : ComponentBase
{
    /// <summary>
    /// Null selects the project comparison dashboard and a value selects the single-version
    /// dashboard. Both OnInitializedAsync and OnHarvested test it, so the requests built and the
    /// service method called always agree.
    /// </summary>
    [Parameter] public LcVersion? Version { get; set; }

    /// <summary>
    /// This is passed unchanged to OpenDocument when the help icon is clicked.
    /// </summary>
    [Parameter] public string HelpTopic { get; set; } = null!;

    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>The rendered dashboard SVG; null until the harvesters complete.</summary>
    private string? _svg;

    /// <summary>The chart requests mounted as hidden harvesters.</summary>
    private IReadOnlyList<ChartHarvestRequest>? _requests;


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.LastChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudToolBar>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudSpacer>(5);
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudIconButton>(7);
                toolbar.AddComponentParameter(8, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
                toolbar.AddComponentParameter(9, "Color", Color.Secondary);
                toolbar.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    norriLor.OpenDocument(HelpTopic);
                }));
                toolbar.CloseComponent();
            }));
            content.CloseComponent();

            // The harvester is mounted only while _svg is null. Setting _svg in OnHarvested takes
            // it out of the tree on the next render.
            if (_svg == null)
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "d-flex justify-center ma-8");
                content.OpenComponent<MudProgressCircular>(13);
                content.AddComponentParameter(14, "Indeterminate", true);
                content.AddComponentParameter(15, "Color", Color.Secondary);
                content.CloseComponent();
                content.CloseElement();

                content.OpenComponent<HiddenChartHarvester>(17);
                content.AddComponentParameter(18, "Requests", _requests);
                // The callback is created with this component as receiver, so Blazor re-renders
                // the dialog after OnHarvested completes.
                content.AddComponentParameter(19, "Harvested", EventCallback.Factory.Create<IReadOnlyDictionary<string, string>>(this, OnHarvested));
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<SvgWithToolbar>(20);
                content.AddComponentParameter(21, "Svg", _svg);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }


    protected override async Task OnInitializedAsync()
    {
        // The keys used here ("npv", "gwp", "stacked") must match the ones OnHarvested reads. A
        // mismatched key silently yields a null picture.
        List<ChartHarvestRequest> requests = [];
        if (Version is null)
        {
            AddRequest(requests, "npv", "summednetpresentvalues", null, 1120, 256);
            AddRequest(requests, "gwp", "gwpsummed", null, 1120, 256);
        }
        else
        {
            // The single version is wrapped in an array because AddRequest takes a sequence of
            // versions.
            AddRequest(requests, "stacked", "npvversionstacked", new[] { Version }, 1220, 512);
        }

        // The count is zero when every view was unknown or produced no rows. OnHarvested then runs
        // at once with an empty map, and every picture it reads is null.
        if (requests.Count == 0)
        {
            // Nothing to harvest — compose the dashboard right away.
            await OnHarvested(new Dictionary<string, string>());
        }
        else
        {
            // _requests is assigned only in this branch, and the following render passes this list
            // to the harvester.
            _requests = requests;
        }
    }


    /// <summary>
    /// Adds one chart harvest request: runs the named view, takes the table of
    /// its first panel, and records it under <paramref name="key"/>.
    /// </summary>
    private void AddRequest(List<ChartHarvestRequest> requests, string key, string viewId, IEnumerable<LcVersion>? versions, int width, int height)
    {
        // An unknown view id adds no request, which later shows up as a null picture for its key.
        ViewDefinition? view = catalog.ById(viewId);
        if (view == null) return;
        // Without versions the one-argument Run overload is used. Only the first panel's table is
        // taken, and any further panels are ignored.
        TableResult? table = (versions == null ? catalog.Run(view) : catalog.Run(view, versions))
            .Panels.FirstOrDefault()?.Table;
        // A view with no panels, no table, or zero rows adds nothing.
        if (table == null || table.Rows.Count == 0) return;
        // The series colours come from the table and the locale from the catalog. Width and height
        // pass through unchanged, for example 1120 and 256 for the comparison charts.
        requests.Add(new ChartHarvestRequest(key, view.Option, table,
            catalog.ColorsFor(table), catalog.Locale, width, height));
    }


    /// <summary>
    /// Called once the harvesters are done (or there were none): fetches the
    /// composed dashboard, with the harvested pictures inlined if any.
    /// </summary>
    private async Task OnHarvested(IReadOnlyDictionary<string, string> pictures)
    {
        // GetValueOrDefault returns null for any key the harvester did not supply, so the service
        // may receive a null picture.
        _svg = Version == null
            ? await dashboardService.MakeCompareDashboardSvgAsString(projectService.Project, pictures.GetValueOrDefault("npv"), pictures.GetValueOrDefault("gwp"))
            : await dashboardService.MakeVersionDashboardSvgAsString(Version, pictures.GetValueOrDefault("stacked"));
        // The request list is dropped once the SVG exists, because the harvester is no longer
        // rendered.
        _requests = null;
        // This forces a render so SvgWithToolbar replaces the spinner, including on the direct
        // call from OnInitializedAsync.
        StateHasChanged();
    }


    //---------------------------

    private void Submit()
    {
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    //---------------------------------------------

    [Inject] private AlvaNor.Services.IDashboardService dashboardService { get; set; } = null!;
    [Inject] private LcProjectService projectService { get; set; } = null!;
    /// <summary>
    /// The catalog supplies view lookup, view execution, table colours and the locale for every
    /// request.
    /// </summary>
    [Inject] private ViewCatalogService catalog { get; set; } = null!;
    [Inject] private HelpState norriLor { get; set; } = null!;
}
