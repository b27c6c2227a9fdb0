/*
 * Renders an icon button that exports either Node or a set of Nodes to a file, using the format
 * chosen by ExportFormat. The Tablified path builds semicolon-separated CSV text in memory, asks
 * the user for a save path, and writes the text there. The Legacy path builds an .xlsx stream
 * through the spreadsheet service. ExportAndOpenHelper runs that export and handles the busy
 * overlay and the localized messages. When Nodes holds any items, the Legacy path first replaces
 * Node with a synthetic parent that holds them as children, so one workbook covers the whole
 * range.
 */
using Humanizer;
using AlvaNor.Services;
using LcInOut;
using LcInterfaces;
using LcModel;
using LcServices;
using SolvaVel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SpreadsheetIO;
using Microsoft.Extensions.Localization;

namespace LcComponents;

public class NodeToSpreadsheetExporter : ComponentBase
{
    public enum NodeExportFormat { Legacy, Tablified }

    /// <summary>
    /// Cascaded shell that shows the busy overlay; it may be absent, so every use below goes
    /// through a null-conditional call.
    /// </summary>
    [CascadingParameter(Name = "MainLayout")] protected IShellControl? mainLayout { get; set; }
    [Parameter] public NodeExportFormat ExportFormat { get; set; } = NodeExportFormat.Legacy;
    [Inject] private ExportAndOpenHelper exportHelper { get; set; } = null!;
    [Inject] private IFileService fileService { get; set; } = null!;
    [Inject] private IFileDialogService fileDialogService { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private LcInOutService inOutService { get; set; } = null!;
    [Inject] private ConverterService converters { get; set; } = null!;
    [Inject] private ILcFactoryService factoryService { get; set; } = null!;
    [Inject] private ISpreadsheetService spreadsheetService { get; set; } = null!;
    [Inject] private SmartLocalizationService smartLocalizer { get; set; } = null!;
    [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; } = null!;
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private AppState appState { get; set; } = null!;
    [Parameter] public LcNode? Node { get; set; }
    [Parameter] public IEnumerable<LcNode>? Nodes { get; set; }
    [Inject] LcProjectService projectService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"/>");
        builder.AddComponentParameter(2, "Color", Color.Secondary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToSpreadSheet));
        builder.CloseComponent();
    }

    private async Task ExportToSpreadSheet()
    {
        if (ExportFormat == NodeExportFormat.Tablified)
            await ExportToSpreadSheetTablified();
        else if (ExportFormat == NodeExportFormat.Legacy)
            await ExportToSpreadSheetLegacy();
    }

    private async Task ExportToSpreadSheetTablified()
    {
        // Node is passed as it stands, so this path ignores Nodes and exports only the single
        // node.
        var csv = inOutService.ExportAsCsv(Node, LcInOutService.OutputMode.Semicolon, ";", true);
        // The stream given to the dialog is empty, so the dialog only picks a path; the CSV text
        // is written to that path afterwards.
        var dialogResult = await fileDialogService.SaveFileAsync("export.csv", new MemoryStream());
        // A cancelled dialog, or one that returns no path, writes nothing and shows no message.
        if (dialogResult.Success && !string.IsNullOrEmpty(dialogResult.FilePath))
        {
            await fileService.WriteAllTextAsync(dialogResult.FilePath, csv);
            Snackbar.Add(dialogResult.FilePath + " saved", Severity.Success);
        }
    }

    /// <summary>
    /// 03-05-2020: Add the ability to export a range of the versions, used on the table.
    /// 28-04-2021: Use the ExportAndOpenHelper for this
    /// </summary>
    private async Task ExportToSpreadSheetLegacy()
    {
        if (Nodes != null && Nodes.Any()) // A range was given - not only the top fellow
        {
            // The synthetic parent overwrites the Node parameter for the rest of this call and
            // gets the label "Multiple", so the file becomes Multiple.xlsx.
            Node = new LcAccountplan {Code = "Multiple", Label = "Multiple"};
            foreach (var node in Nodes)
                Node.AddChild(node);
        }

        // Dehumanize turns the label into PascalCase without spaces, for example "budget plan"
        // gives BudgetPlan.xlsx.
        var filename = $"{Node!.Label.Dehumanize()}.xlsx";

        // The helper receives the stream factory, the localized progress, success, failure and
        // open-prompt texts, overlay show and hide callbacks, and a function that lets it localize
        // its own message keys.
        await exportHelper.RunAsync(
            filename,
            Factory,
            localizer["ExportingversionToSpreadsheet"],
            localizer["SpreedsheetWasSaved"],
            localizer["SpreadsheetWasNotSaved"],
            $"{localizer["ProblemCreatingSpreadsheet"]} ",
            localizer["WouldYouLikeToViewTheSavedFile"],
            LcConstants.AppNameAndVersion,
            msg => mainLayout?.ShowBuzyOverlay(msg),
            () => mainLayout?.HideBuzyOverlay(),
            mess => localizer[mess]);

        // Runs only when the helper asks for the stream, and reads Node at that moment, so it sees
        // the synthetic parent when one was built.
        Stream? Factory()
        {
            // Arrive when the export needs to create a spreadsheet
            return spreadsheetService.Export(Node!);
        }
    }

    /// <summary>
    /// Shows body as markdown in a confirm dialog that Escape can close. It returns true only when
    /// the dialog closes without cancel; a null result also counts as false.
    /// </summary>
    private async Task<bool> OpenDialog(string title, string body)
    {
            var parameters = new DialogParameters { [nameof(DialogMarkdownConfirm.TheMarkDown)] = body };
            var options = new DialogOptions { CloseOnEscapeKey = true };
            var markdownDialog = await DialogService.ShowAsync<DialogMarkdownConfirm>(title, parameters, options);
            var result = await markdownDialog.Result;

            return result is { Canceled: false };
    }
}
