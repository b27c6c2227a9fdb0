/*
 * Opens a dialog that runs one catalog view and draws each result panel as an EChart. It also
 * offers help and PNG export. OnInitialized looks up the view by ViewId, runs it (with the given
 * Version, if any) and sizes the chart reference array to the panel count. The render tree then
 * shows a help toolbar, followed by exactly one of: an error for an unknown view, a warning with
 * the run's rejection text, an info note when there are no rows, or the charts. Each chart's
 * reference is stored by panel index, so the export button beside a panel can fetch that chart's
 * picture in SaveAsPng and pass the bytes to the file handling service.
 */
using NorriLor.Ui;
using Humanizer;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class ViewChartDialog : ComponentBase
{
    // material icons, PNG glyph
    private const string PngIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><title>file-png-box</title>"
        + "<path d=\"M19 3H5C3.9 3 3 3.9 3 5V19C3 20.1 3.9 21 5 21H19C20.1 21 21 20.1 21 19V5C21 3.9 20.1 3 19 3M9 11.5"
        + "C9 12.3 8.3 13 7.5 13H6.5V15H5V9H7.5C8.3 9 9 9.7 9 10.5V11.5M14 15H12.5L11.5 12.5V15H10V9H11.5L12.5 11.5V9H14"
        + "V15M19 10.5H16.5V13.5H17.5V12H19V13.7C19 14.4 18.5 15 17.7 15H16.4C15.6 15 15.1 14.3 15.1 13.7V10.4C15 9.7 15.5 "
        + "9 16.3 9H17.6C18.4 9 18.9 9.7 18.9 10.3V10.5H19M6.5 10.5H7.5V11.5H6.5V10.5Z\" /></svg>";

    /// <summary>
    /// Supplied by the surrounding MudBlazor dialog. Submit and Cancel use it to close the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

    [Parameter] public string ViewId { get; set; }
    [Parameter] public LcVersion Version { get; set; }
    [Parameter] public string HelpTopic { get; set; }

    /// <summary>
    /// Opens the help document named by HelpTopic when the toolbar's help button is clicked.
    /// </summary>
    [Inject] private HelpState norriLor { get; set; }
    [Inject] private ILcFileHandlingService fileHandling { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private AppState appState { get; set; }
    [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
    [Inject] private ViewCatalogService catalog { get; set; }
    [Inject] private LcProjectService projectService { get; set; }

    /// <summary>
    /// Starts empty, so an export attempted before initialization finds no chart and reports an
    /// error instead of throwing.
    /// </summary>
    private EChart[] _charts = [];

    private ViewDefinition _view;
    private ViewResult _result;
    /// <summary>
    /// Falls back to an empty list when no result exists, so the panel loop and panel count still
    /// work for an unknown view.
    /// </summary>
    private IReadOnlyList<ViewPanel> Panels => _result?.Panels ?? [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", (DefaultFocus?)DefaultFocus.LastChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudToolBar>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudSpacer>(5);
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(6, "\n\n            ");
                toolbar.OpenComponent<MudIconButton>(7);
                toolbar.AddComponentParameter(8, "Icon",
                    "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
                toolbar.AddComponentParameter(9, "Color", Color.Secondary);
                toolbar.AddComponentParameter(10, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { norriLor.OpenDocument(HelpTopic); }));
                toolbar.CloseComponent();
            }));
            content.CloseComponent();

            // The view id did not match any catalog entry. The unknown id is shown, and the return
            // skips all later branches.
            if (_view is null)
            {
                content.OpenComponent<MudAlert>(11);
                content.AddComponentParameter(12, "Severity", Severity.Error);
                content.AddComponentParameter(13, "Class", "ma-4");
                content.AddAttribute(14, "ChildContent", (RenderFragment)(alert => alert.AddContent(15, ViewId)));
                content.CloseComponent();
                return;
            }

            // A rejection from the run takes priority over the row check, and its text is shown as
            // a warning.
            if (_result?.Rejection is { } rejection)
            {
                content.OpenComponent<MudAlert>(16);
                content.AddComponentParameter(17, "Severity", Severity.Warning);
                content.AddComponentParameter(18, "Class", "ma-4");
                content.AddAttribute(19, "ChildContent", (RenderFragment)(alert => alert.AddContent(20, rejection)));
                content.CloseComponent();
                return;
            }

            // Runs only for a known view with no rejection. A missing result or zero rows gives
            // the localized "no data" note instead of empty charts.
            if (_result is null || _result.RowCount == 0)
            {
                content.OpenComponent<MudAlert>(21);
                content.AddComponentParameter(22, "Severity", Severity.Info);
                content.AddComponentParameter(23, "Class", "ma-4");
                content.AddAttribute(24, "ChildContent",
                    (RenderFragment)(alert => alert.AddContent(25, (string)localizer["NoDataInTableYet"])));
                content.CloseComponent();
                return;
            }

            for (int i = 0; i < Panels.Count; i++)
            {
                // Copies the loop variable because a C# for loop shares one variable across
                // iterations. Lambdas capturing i would all see the final count, so clicks and
                // reference captures would hit the wrong slot or go out of range.
                int index = i;
                ViewPanel panel = Panels[index];
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "mx-4 mb-6");
                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "d-flex align-center");
                // The title is optional. Without one, only the spacer and the export button appear
                // in the panel's header row.
                if (panel.Title is { } title)
                {
                    content.OpenComponent<MudText>(30);
                    content.AddComponentParameter(31, "Typo", Typo.subtitle1);
                    content.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, title)));
                    content.CloseComponent();
                }
                content.OpenComponent<MudSpacer>(34);
                content.CloseComponent();
                content.AddMarkupContent(35, "\n                        ");
                content.OpenComponent<MudTooltip>(36);
                content.AddComponentParameter(37, "Text", (string)tooltipLocalizer["ExportAsPng"]);
                content.AddComponentParameter(38, "Delay", appState.TootltipDelay);
                content.AddAttribute(39, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(40);
                    tooltip.AddComponentParameter(41, "Icon", PngIcon);
                    tooltip.AddComponentParameter(42, "Color", Color.Secondary);
                    tooltip.AddComponentParameter(43, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsPng(index, panel.Title)));
                    tooltip.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(44, "\n\n                    ");
                content.OpenComponent<EChart>(45);
                content.AddComponentParameter(46, "Option", _view.Option);
                content.AddComponentParameter(47, "Result", panel.Table);
                content.AddComponentParameter(48, "Colors", catalog.ColorsFor(panel.Table));
                content.AddComponentParameter(49, "Locale", catalog.Locale);
                content.AddComponentParameter(50, "MoneyUnit", catalog.MoneyUnit);
                // Several panels are each given 40vh so they share the dialog. A single panel gets
                // 60vh.
                content.AddComponentParameter(51, "Height", Panels.Count > 1 ? "40vh" : "60vh");
                // Stores the rendered chart in the slot for its panel. This depends on _charts
                // already being sized to Panels.Count in OnInitialized.
                content.AddComponentReferenceCapture(52, value => _charts[index] = (EChart)value);
                content.CloseComponent();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        _view = catalog.ById(ViewId);
        if (_view is null) return;
        // Without a Version, the view runs through the three-argument overload. Otherwise the
        // single version is passed as a one-element array to the four-argument overload.
        _result = Version is null
            ? catalog.Run(_view, null, null)
            : catalog.Run(_view, [Version], null, null);
        // One slot per panel, filled later by the reference captures during rendering.
        _charts = new EChart[Panels.Count];
    }

    /// Saves the panel's echarts picture as a PNG, OnClick, naming it after project, view and panel.
    private async Task SaveAsPng(int index, string panelTitle)
    {
        // Returns null when the index has no slot or the chart has not been captured yet. Both
        // cases lead to the "not saved" message.
        var chart = _charts.ElementAtOrDefault(index);
        if (chart is null)
        {
            Snackbar.Add(localizer["ImageWasNotSaved"], Severity.Error); 
            return;
        }
        try
        {
            var bytes = await chart.PictureAsync();
            // A null picture means the chart gave no image, which is treated the same as a missing
            // chart.
            if (bytes is null)
            {
                Snackbar.Add(localizer["ImageWasNotSaved"], Severity.Error); 
                return;
            }

            // A false result shows no message at all. Only a true result confirms the save.
            var saved = await fileHandling.SaveBytesAsAsync(bytes, SuggestedName(panelTitle) + ".png", "image/png");
            if (saved)
            {
                Snackbar.Add(localizer["WasSaved"], Severity.Info); 
            }
        }
        catch (Exception e)
        {
            Snackbar.Add($"{localizer["ImageWasNotSaved"]} - {e.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// Builds the file name from the Dehumanize form of the project label (spaces removed, words
    /// Pascal-cased), the view id, and the Dehumanize form of the panel title if there is one. For
    /// example, project "my project", view id "costs" and title "by year" give
    /// "MyProject_costs_ByYear". A null label gives an empty first part, so the name then starts
    /// with "_".
    /// </summary>
    private string SuggestedName(string panelTitle) =>
        (projectService.Project.Label ?? "").Dehumanize() + "_" + _view.Id
        + (panelTitle is null ? "" : "_" + panelTitle.Dehumanize());

    /// <summary>
    /// Closes the dialog with an Ok result carrying true. Cancel closes it as cancelled.
    /// </summary>
    void Submit() => MudDialog.Close(DialogResult.Ok(true));
    void Cancel() => MudDialog.Cancel();
}
