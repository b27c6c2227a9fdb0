/*
 * Renders a row of tooltip-wrapped icon buttons, each of which opens a MudBlazor dialog for the
 * current version, the group or the whole project. BuildRenderTree picks which buttons appear from
 * the Version, Group and ShowAlternativeSelector parameters, and from whether the version has a
 * maintenance calculation type. AddQuickViewButton wraps each button in a MudTooltip whose delay
 * comes from the shared AppState. Each click handler builds dialog parameters and options and
 * awaits DialogService.ShowAsync. The alternative, group and project-criteria handlers then wait
 * for the dialog to close and raise OnDialogClosed.
 */
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents;
/// <summary>
/// Builds its markup in code through BuildRenderTree rather than a Razor template, so the set of
/// buttons is chosen by plain conditionals on every render.
/// </summary>
public class QuickViewButtons : ComponentBase
{
    /// <summary>
    /// These icon constants are inline SVG element markup, not file paths, and are passed unchanged
    /// as the MudIconButton Icon value.
    /// </summary>
    private const string EditAlternativeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M1,11v10h6v-5h2v5h6V11L8,6L1,11z M13,19h-2v-5H5v5H3v-6.97l5-3.57l5,3.57V19z\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"11\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"15\"/><polygon points=\"10,3 10,4.97 12,6.4 12,5 21,5 21,19 17,19 17,21 23,21 23,3\"/></g></g>";
    private const string EditGroupIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9 13.75c-2.34 0-7 1.17-7 3.5V19h14v-1.75c0-2.33-4.66-3.5-7-3.5zM4.34 17c.84-.58 2.87-1.25 4.66-1.25s3.82.67 4.66 1.25H4.34zM9 12c1.93 0 3.5-1.57 3.5-3.5S10.93 5 9 5 5.5 6.57 5.5 8.5 7.07 12 9 12zm0-5c.83 0 1.5.67 1.5 1.5S9.83 10 9 10s-1.5-.67-1.5-1.5S8.17 7 9 7zm7.04 6.81c1.16.84 1.96 1.96 1.96 3.44V19h4v-1.75c0-2.020-3.5-3.17-5.96-3.44zM15 12c1.93 0 3.5-1.57 3.5-3.5S16.93 5 15 5c-.54 0-1.04.13-1.5.35.63.89 1 1.98 1 3.15s-.37 2.26-1 3.15c.46.22.96.35 1.5.35z\"/>";
    private const string SummedNetPresentValuesIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,5.47L12,12L7.62,7.62L3,11V8.52L7.83,5l4.38,4.38L21,3L21,5.47z M21,15h-4.7l-4.17,3.34L6,12.41l-3,2.13L3,17l2.8-2 l6.2,6l5-4h4V15z\"/></g>";
    private const string NpvVersionStackedIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";
    private const string ProjectCriteriaIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12.36 6l.4 2H18v6h-3.36l-.4-2H7V6h5.36M14 4H5v17h2v-7h5.6l.4 2h7V6h-5.6L14 4z\"/>";
    private const string DashboardIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 5v2h-4V5h4M9 5v6H5V5h4m10 8v6h-4v-6h4M9 17v2H5v-2h4M21 3h-8v6h8V3zM11 3H3v10h8V3zm10 8h-8v10h8V11zm-10 4H3v6h8v-6z\"/>";
    private const string MaintenanceDashboardIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M19,19H5V5h14V19z\"/><rect height=\"5\" width=\"2\" x=\"7\" y=\"12\"/><rect height=\"10\" width=\"2\" x=\"15\" y=\"7\"/><rect height=\"3\" width=\"2\" x=\"11\" y=\"14\"/><rect height=\"2\" width=\"2\" x=\"11\" y=\"10\"/></g></g>";

    [Inject] private MudBlazor.IDialogService DialogService { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }

    [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

    [Inject] private AlvaNor.Services.AppState appState { get; set; }
    [Inject] private IDashboardService dashboardService { get; set; }

    /// <summary>
    /// When true, an AlternativesSelectorButton is rendered before all the quick-view buttons.
    /// </summary>
    [Parameter] public bool ShowAlternativeSelector { get; set; } = false;
    /// <summary>
    /// Only forwarded to AlternativesSelectorButton, so it has no effect unless
    /// ShowAlternativeSelector is true.
    /// </summary>
    [Parameter]
    public bool ForceReloadOnAlternativesSelect { get; set; } = false;

    /// <summary>
    /// When null, the edit-alternative and maintenance buttons are hidden; the chart and dashboard
    /// dialogs still open and receive null as their Version.
    /// </summary>
    [Parameter] public LcVersion Version { get; set; } = null;
    /// <summary>
    /// When null, the edit-group and stacked NPV chart buttons are hidden.
    /// </summary>
    [Parameter] public LcGroup Group { get; set; } = null;

    /// <summary>
    /// Raised only after the alternative, group and project-criteria dialogs close, whether or not
    /// they were cancelled; the chart and dashboard dialogs never raise it.
    /// </summary>
    [Parameter] public EventCallback OnDialogClosed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowAlternativeSelector)
        {
            builder.OpenComponent<AlternativesSelectorButton>(0);
            builder.AddComponentParameter(1, "ForceReloadOnAlternativesSelect", ForceReloadOnAlternativesSelect);
            builder.CloseComponent();
        }

        if (Version != null)
        {
            // Each button sits in its own region, which gives it a separate sequence-number scope.
            // That lets AddQuickViewButton reuse sequence numbers 0 to 8 for every button without
            // confusing Blazor's diffing when buttons appear or disappear.
            builder.OpenRegion(2);
            AddQuickViewButton(builder, tooltipLocalizer["EditAlternative"], EditAlternativeIcon, OpenAlternativeDialog);
            builder.CloseRegion();
        }

        if (Group != null)
        {
            builder.OpenRegion(3);
            AddQuickViewButton(builder, tooltipLocalizer["EditGroup"], EditGroupIcon, OpenGroupDialog);
            builder.CloseRegion();
        }

        builder.OpenRegion(4);
        // The string passed here becomes the ViewId parameter, which selects the chart that
        // ViewChartDialog shows.
        AddQuickViewButton(builder, tooltipLocalizer["ViewSummedNetpresentValues"], SummedNetPresentValuesIcon, () => OpenChartDialog("summednetpresentvalues"));
        builder.CloseRegion();

        if (Group != null)
        {
            builder.OpenRegion(5);
            AddQuickViewButton(builder, tooltipLocalizer["ViewNpvVersionStacked"], NpvVersionStackedIcon, () => OpenChartDialog("npvversionstacked"));
            builder.CloseRegion();
        }

        builder.OpenRegion(6);
        // Unlike the other buttons, this tooltip is fixed text and not a localizer lookup.
        AddQuickViewButton(builder, "Projektets målsætninger", ProjectCriteriaIcon, OpenProjectCriteriaDialog);
        builder.CloseRegion();

        // Inserts literal line breaks as markup between the criteria button and the dashboard
        // button.
        builder.AddMarkupContent(7, "\n\n");

        builder.OpenRegion(8);
        AddQuickViewButton(builder, tooltipLocalizer["ViewAlternativeDashboard"], DashboardIcon, () => OpenDashboardDialog());
        builder.CloseRegion();

        // The maintenance dashboard is offered only when a version is present and its
        // MaintenanceCalculationType is non-empty; a null or empty type hides the button.
        if (Version != null && !string.IsNullOrEmpty(Version.MaintenanceCalculationType))
        {
            builder.OpenRegion(9);
            AddQuickViewButton(builder, tooltipLocalizer["ViewMaintenanceDashboard"], MaintenanceDashboardIcon, OpenMaintenanceDashboardDialog);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Task&lt;bool&gt; handlers fit the Func&lt;Task&gt; parameter because Task&lt;bool&gt;
    /// derives from Task, so their bool result is discarded here.
    /// </summary>
    private void AddQuickViewButton(RenderTreeBuilder builder, string tooltip, string icon, Func<Task> onClick)
    {
        // Read on every render, so a change to the AppState delay takes effect the next time this
        // component renders.
        double delay = appState.TootltipDelay;

        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddComponentParameter(2, "Delay", delay);
        // The icon button is supplied as the tooltip's ChildContent render fragment, which places
        // the tooltip around it.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIconButton>(4);
            content.AddComponentParameter(5, "Color", Color.Secondary);
            content.AddComponentParameter(6, "Icon", icon);
            content.AddComponentParameter(7, "Class", "ma-2");
            // Passing this as the receiver makes Blazor re-render this component after the awaited
            // handler completes.
            content.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns true unless the dialog was cancelled; AddQuickViewButton ignores that value.
    /// </summary>
    private async Task<bool> OpenAlternativeDialog()
    {
        DialogParameters parameters = new()
        {
            { "Version", Version },
        };
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true
        };
        // Version is non-null here because the button is rendered only when Version is set; the
        // title is the localized label followed by the version name.
        IDialogReference dialogRef = await DialogService.ShowAsync<AlternativeDialog>($"{localizer["AlternativeDetails"]} - {Version.Name}", parameters, options);
        DialogResult result = await dialogRef.Result;

        // Runs after the dialog closes for any reason, so the parent is notified even on cancel.
        await OnDialogClosed.InvokeAsync();
        return !result.Canceled;
    }

    private async Task<bool> OpenGroupDialog()
    {
        DialogParameters parameters = new()
        {
            { "Group", Group },
        };

        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            CloseButton = true
        };

        // As with the alternative dialog, Group is non-null because the button is only rendered
        // when Group is set.
        IDialogReference dialogRef = await DialogService.ShowAsync<GroupDialog>($"{localizer["GroupDetails"]}  - {Group.Name}", parameters, options);
        DialogResult result = await dialogRef.Result;

        await OnDialogClosed.InvokeAsync();
        return !result.Canceled;
    }

    /// <summary>
    /// Shows the project criteria with no dialog parameters, waits for the dialog to close and then
    /// notifies the parent.
    /// </summary>
    private async Task OpenProjectCriteriaDialog()
    {
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true
        };

        IDialogReference dialogRef = await DialogService.ShowAsync<ProjectCriteriaDialog>(localizer["ProjectCriteria"], options);
        await dialogRef.Result;
        await OnDialogClosed.InvokeAsync();
    }


    /// <summary>
    /// Shared by both chart buttons; chartType is passed through as ViewId, and Version may be null
    /// when no version is set.
    /// </summary>
    private async Task<bool> OpenChartDialog(string chartType)
    {
        DialogParameters parameters = new()
        {
            { "ViewId", chartType },
            { "Version", Version },
            { "HelpTopic", "visning" }
        };
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true
        };
        IDialogReference dialogRef = await DialogService.ShowAsync<ViewChartDialog>(localizer["Chart"], parameters, options);
        DialogResult result = await dialogRef.Result;

        return !result.Canceled;
    }

    /// <summary>
    /// Builds the maintenance rose chart from the version's question flats,
    /// lets the dashboard service embed it in the maintenance dashboard SVG
    /// and shows that in a dialog.
    /// </summary>
    private async Task OpenMaintenanceDashboardDialog()
    {
        // Keeps only the LcQuestions entries of the version's knowledge flats; a null Version or
        // Knowledge yields an empty sequence, so the chart is still built.
        var questions = Version?.Knowledge?.Flats.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>();
        var chartSvg = SolvaVel.Services.MaintenanceRoseChartRenderer.BuildStandaloneSvg(questions, localizer);

        // The rose chart SVG is handed to the dashboard service, which returns the complete
        // dashboard SVG as a string for SvgDialog.
        var dashboardSvg = await dashboardService.MakeMaintenanceDashboardSvgAsString(Version, chartSvg);

        DialogParameters parameters = new()
        {
            { "TheSvg", dashboardSvg },
            { "HelpTopic", "results-dashboards-maintenance" }
        };
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true
        };
        // The dialog is shown without awaiting its result, so the handler completes once the
        // dialog opens, and OnDialogClosed is never raised.
        await DialogService.ShowAsync<SvgDialog>(localizer["MaintenanceDashboard"], parameters, options);
    }

    private async Task<bool> OpenDashboardDialog()
    {
        // Chooses the help topic by context. With neither Version nor Group set, it uses the
        // compare topic; if either is set, for example Group alone, it uses the alternatives
        // topic.
        var helpTopic = (Version == null) && (Group == null)
            ? "results-dashboards-compares"
            : "results-dashboards-alternatives";

        DialogParameters parameters = new()
        {
            { "Version", Version },
            { "HelpTopic", helpTopic },
        };
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true
        };
        IDialogReference dialogRef = await DialogService.ShowAsync<DashboardDialog>(localizer["Dashboard"], parameters, options);
        DialogResult result = await dialogRef.Result;

        return !result.Canceled;
    }
}
