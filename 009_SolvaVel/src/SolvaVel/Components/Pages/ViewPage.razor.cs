using Csv;
using Humanizer;
using AlvaNor.Services;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SpreadsheetIO;
using System.Collections.Generic;
using System.Data;


namespace LcComponents;

/// <summary>
/// The view page: looks a view up, runs it, and renders its panels - each the view's chart and
/// the result table. A parametrised view offers a selector over its parameter options.
/// Beyond displaying, it offers copying a panel's table, saving a panel's chart as an image,
/// exporting the tables to a spreadsheet, and a switch between the table and the chart.
/// </summary>
[Route("/visning/{Id}")]
public partial class ViewPage : ComponentBase
{
    const string PngIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><title>file-png-box</title><path d=\"M19 3H5C3.9 3 3 3.9 3 5V19C3 20.1 3.9 21 5 21H19C20.1 21 21 20.1 21 19V5C21 3.9 20.1 3 19 3M9 11.5C9 12.3 8.3 13 7.5 13H6.5V15H5V9H7.5C8.3 9 9 9.7 9 10.5V11.5M14 15H12.5L11.5 12.5V15H10V9H11.5L12.5 11.5V9H14V15M19 10.5H16.5V13.5H17.5V12H19V13.7C19 14.4 18.5 15 17.7 15H16.4C15.6 15 15.1 14.3 15.1 13.7V10.4C15 9.7 15.5 9 16.3 9H17.6C18.4 9 18.9 9.7 18.9 10.3V10.5H19M6.5 10.5H7.5V11.5H6.5V10.5Z\" /></svg>";

    const string TableIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 10.02h5V21h-5zM17 21h3c1.1 0 2-.9 2-2v-9h-5v11zm3-18H5c-1.1 0-2 .9-2 2v3h19V5c0-1.1-.9-2-2-2zM3 19c0 1.1.9 2 2 2h3V10H3v9z\"/>";

    const string ChartIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";

    const string ExportIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"/>";

    const string CopyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    #region fields

    /// <summary>
    /// The id of the view to show.
    /// </summary>
    [Parameter]
    public string Id { get; set; } = null!;

    EChart[] _charts = Array.Empty<EChart>();

    [Inject] IClipboardService clipboardService { get; set; } = null!;

    [Inject] ILcFileHandlingService fileHandling { get; set; } = null!;

    [Inject] ExportAndOpenHelper exportHelper { get; set; } = null!;

    [Inject] ISpreadsheetService spreadsheetService { get; set; } = null!;

    [Inject] NavigationManager nav { get; set; } = null!;

    [Inject] ISnackbar Snackbar { get; set; } = null!;

    [Inject] ViewCatalogService catalog { get; set; } = null!;

    [Inject] AppState appState { get; set; } = null!;

    [Inject] IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; } = null!;

    [Inject] IStringLocalizer<AppResources> localizer { get; set; } = null!;

    [Inject] LcProjectService projectService { get; set; } = null!;

    [CascadingParameter(Name = "MainLayout")]
    protected IShellControl? mainLayout { get; set; }

    #endregion

    #region properties

    LcViews.ViewDefinition? _view;
    LcViews.ViewResult? _result;
    LcViews.ViewMode _mode;
    string? _chartError;
    string? _loadedId;
    string? _parameter;
    IReadOnlyList<string> _parameterOptions = Array.Empty<string>();

    /// <summary>
    /// The panels the view produced - one, or per faceted cell.
    /// </summary>
    IReadOnlyList<ViewPanel> Panels => _result?.Panels ?? Array.Empty<ViewPanel>();

    bool ShowChart => _mode == LcViews.ViewMode.Chart;

    int RowCount => _result?.RowCount ?? 0;

    string? TableRejection =>
        _view is not null && _result is not null
            ? ViewModes.Rejection(_view, LcViews.ViewMode.Table, _result)
            : null;

    string? ChartRejection =>
        _view is not null && _result is not null
            ? ViewModes.Rejection(_view, LcViews.ViewMode.Chart, _result)
            : null;

    #endregion

    #region methods

    protected override void OnInitialized()
    {
        appState.ActiveMemento = null;
    }

    protected override void OnParametersSet()
    {
        _view = catalog.ById(Id);
        if (_view is null)
        {
            return;
        }

        if (_view.Parameter is not null)
        {
            _parameterOptions = catalog.ParameterOptions(_view);
            if (_parameter is null || _loadedId != Id || !_parameterOptions.Contains(_parameter))
            {
                _parameter = _parameterOptions.FirstOrDefault();
            }
        }

        _result = catalog.Run(_view, _parameter);
        _chartError = null;
        SyncChartSlots();

        if (_loadedId != Id)
        {
            _loadedId = Id;
            _parameter = _parameterOptions.FirstOrDefault();
            _mode = ViewModes.Opening(_view, _result);
        }
        else if (ViewModes.Rejection(_view, _mode, _result) is not null)
        {
            _mode = _mode == LcViews.ViewMode.Chart ? LcViews.ViewMode.Table : LcViews.ViewMode.Chart;
        }
    }

    /// <summary>
    /// Switch what is shown - the table or the chart.
    /// </summary>
    void SetMode(LcViews.ViewMode mode)
    {
        _mode = mode;
        _chartError = null;
    }

    /// <summary>
    /// Re-run the view with its parameter set to the given value.
    /// </summary>
    void SetParameter(string value)
    {
        _parameter = value;
        _chartError = null;
        _result = catalog.Run(_view!, _parameter);
        SyncChartSlots();
    }

    /// <summary>
    /// One chart per panel - keep the reference slots aligned with the panels, which a
    /// re-run may have added to or taken away from.
    /// </summary>
    void SyncChartSlots()
    {
        if (_charts.Length != Panels.Count)
        {
            Array.Resize(ref _charts, Panels.Count);
        }
    }

    /// <summary>
    /// Remember a chart's error and re-render, so the table is shown as well.
    /// </summary>
    void OnChartError(string error)
    {
        if (_chartError == error)
        {
            return;
        }

        _chartError = error;
        StateHasChanged();
    }

    /// <summary>
    /// Save a panel's chart as a png through the file service, named for the project, the
    /// view and the panel. The busy overlay stays up while the image is made and saved.
    /// </summary>
    async Task SaveAsPng(int index, string? panelTitle)
    {
        var chart = _charts.ElementAtOrDefault(index);
        if (chart is null)
        {
            Snackbar.Add(localizer["ImageWasNotSaved"], Severity.Error);
            return;
        }

        mainLayout?.ShowBuzyOverlay(localizer["ExportingToPng"]);
        bool saved;
        try
        {
            var bytes = await chart.PictureAsync();
            if (bytes is null)
            {
                mainLayout?.HideBuzyOverlay();
                Snackbar.Add(localizer["ImageWasNotSaved"], Severity.Error);
                return;
            }

            saved = await fileHandling.SaveBytesAsAsync(bytes, SuggestedName(panelTitle) + ".png", "image/png");
        }
        catch (Exception ex)
        {
            mainLayout?.HideBuzyOverlay();
            Snackbar.Add(localizer["ImageWasNotSaved"] + " - " + ex.Message, Severity.Error);
            return;
        }

        mainLayout?.HideBuzyOverlay();
        if (saved)
        {
            Snackbar.Add(localizer["WasSaved"], Severity.Info);
        }
    }

    string SuggestedName(string? panelTitle)
    {
        var name = (projectService.Project.Label ?? "").Dehumanize() + "_" + _view!.Id;
        return panelTitle is null ? name : name + "_" + panelTitle.Dehumanize();
    }

    /// <summary>
    /// Export the result tables to a spreadsheet, one sheet per panel.
    /// </summary>
    async Task ExportToSpreadSheet()
    {
        if ((_result is null || !_result.Ok || RowCount == 0))
        {
            Snackbar.Add(localizer["NothingSaved"], Severity.Error);
            return;
        }

        var name = SuggestedName(null) + ".xlsx";

        await exportHelper.RunAsync(name, () => spreadsheetService.ExportTables(
            Panels.Select((p, i) => ToDataTable(p.Table, p.Title ?? catalog.DisplayName(_view!))),
            Localize),
            localizer["ExportingToSpreadsheet"],
            localizer["SpreedsheetWasSaved"],
            localizer["SpreadsheetWasNotSaved"],
            $"{localizer["ProblemCreatingSpreadsheet"]} ",
            localizer["WouldYouLikeToViewTheSavedFile"],
            LcConstants.AppNameAndVersion,
            msg => mainLayout?.ShowBuzyOverlay(msg),
            () => mainLayout?.HideBuzyOverlay(),
            Localize);
    }

    /// <summary>
    /// Looks a resource key up in the app's resources.
    /// </summary>
    /// <param name="key">The resource key.</param>
    /// <returns>The localized text.</returns>
    string Localize(string key) => localizer[key];

    /// <summary>
    /// The panel's result table on the clipboard - one result view, copied as it stands.
    /// </summary>
    void CopyToClipboard(int index)
    {
        var panel = Panels.ElementAtOrDefault(index);
        if (panel is null || panel.Table.RowCount == 0)
        {
            Snackbar.Add(localizer["NoDataInTableYet"], Severity.Info);
            return;
        }

        clipboardService.WriteTextToClipboard(TableResultClipboard.ToTsv(panel.Table, catalog.Locale));
        Snackbar.Add(localizer["TableCopiedToClipboard"], Severity.Success);
    }

    static DataTable ToDataTable(TableResult result, string name)
    {
        var table = new DataTable(name);
        foreach (var column in result.Columns)
        {
            table.Columns.Add(column.Header, column.Kind == ColumnKind.Text ? typeof(string) : typeof(decimal));
        }

        foreach (var row in result.Rows)
        {
            var values = new object[result.Columns.Count];
            for (var i = 0; i < values.Length; i++)
            {
                var value = i < row.Length ? row[i] : null;
                values[i] = value is null ? DBNull.Value : value is int number && result.Columns[i].Kind != ColumnKind.Text ? (decimal)number : value;
            }

            table.Rows.Add(values);
        }

        return table;
    }

    #endregion
}
