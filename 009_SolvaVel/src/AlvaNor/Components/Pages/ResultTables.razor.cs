/*
 * Blazor page that shows result tables for the loaded project and exports them to a spreadsheet.
 * When the route's tableType changes, OnParametersSetAsync clears Selections, renders once so the
 * placeholder shows, then builds new selections through TableService and, for "prerequisites", a
 * table of development rates per version. BuildRenderTree reads that state and renders one of four
 * things: an alert when no project is loaded, a toolbar plus posting tables for each selection,
 * the prerequisites string table, or a placeholder heading. The export button writes the current
 * selections, or a dataset table, to an .xlsx file through ExportAndOpenHelper while the main
 * layout's busy overlay is shown.
 */
using Humanizer;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SpreadsheetIO;

namespace LcComponents
{
    /// <summary>
    /// The catch-all segment puts the whole rest of the path, slashes included, into tableType.
    /// </summary>
    [Route("/results/tables/{*tableType}")]
    public class ResultTables : ComponentBase
    {

        /// <summary>
        /// Compared with "costtypesperyear" and "prerequisites", used as a localizer key, and used
        /// in the export file name.
        /// </summary>
        [Parameter] public string? tableType { get; set; }
        /// <summary>
        /// Null while loading or when TableService produced no selections. When it is not null,
        /// this branch wins over Prerequisites, both in rendering and in export.
        /// </summary>
        private List<LcSelection>? Selections { get; set; }
        /// <summary>
        /// Item1 holds the column headers and Item2 the rows, each with one cell per header.
        /// </summary>
        private Tuple<List<string>, List<string[]>>? Prerequisites { get; set; }

        /// <summary>
        /// Holds the tableType that was last loaded, so re-setting the same parameter does not
        /// rebuild the tables.
        /// </summary>
        private string? _oldTabletype;


        /// <summary>
        /// The sequence numbers are fixed literals, so Blazor's diffing sees the same number for a
        /// given frame on every render, even inside the loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns before the toolbar, so without a project only the alert is shown.
            if (!projectService.HasProject)
            {
                builder.OpenComponent<MudAlert>(0);
                builder.AddComponentParameter(1, "Severity", Severity.Info);
                builder.AddComponentParameter(2, "Class", "ma-4");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert => alert.AddContent(4, localizer["NoProjectLoaded"].Value)));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudToolBar>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<AlternativesSelectorButton>(7);
                toolbar.AddComponentParameter(8, "ForceReloadOnAlternativesSelect", true);
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSpacer>(9);
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudTooltip>(10);
                toolbar.AddComponentParameter(11, "Text", tooltipLocalizer["ExportToSpreadsheet"].Value);
                toolbar.AddComponentParameter(12, "Delay", (double)appState.TootltipDelay);
                toolbar.AddAttribute(13, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(14);
                    tooltip.AddComponentParameter(15, "Size", Size.Large);
                    tooltip.AddComponentParameter(16, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"/>");
                    tooltip.AddComponentParameter(17, "Color", Color.Secondary);
                    // Because the callback is bound to this component, the page re-renders after
                    // the export task finishes.
                    tooltip.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToSpreadSheet));
                    tooltip.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();

            if (Selections != null)
            {
                foreach (var selection in Selections)
                {
                    // A heading per selection only helps to tell several selections apart, so it
                    // is left out when there is just one.
                    if (Selections.Count > 1)
                    {
                        builder.OpenComponent<MudText>(19);
                        builder.AddComponentParameter(20, "Class", "ma-3");
                        builder.AddComponentParameter(21, "Typo", Typo.h4);
                        builder.AddAttribute(22, "ChildContent", (RenderFragment)(title => title.AddContent(23, selection.Name)));
                        builder.CloseComponent();
                    }

                    if (selection.HasLccPostings)
                    {
                        // The per-year cost-type view hides the net present value and annuity
                        // columns. Every other table type keeps the component's defaults.
                        if (tableType == "costtypesperyear")
                        {
                            builder.OpenComponent<ResultTablePostings>(24);
                            builder.AddComponentParameter(25, "Selection", selection);
                            builder.AddComponentParameter(26, "ShowNetpresentValue", false);
                            builder.AddComponentParameter(27, "ShowAnnuityValue", false);
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.OpenComponent<ResultTablePostings>(28);
                            builder.AddComponentParameter(29, "Selection", selection);
                            builder.CloseComponent();
                        }
                    }

                    if (selection.HasLcaPostings)
                    {
                        builder.OpenComponent<ResultTableLcaPostings>(30);
                        builder.AddComponentParameter(31, "Selection", selection);
                        builder.CloseComponent();
                    }

                    if (selection.HasRowPostings)
                    {
                        builder.OpenComponent<ResultTableRowPostings>(32);
                        builder.AddComponentParameter(33, "Selection", selection);
                        builder.CloseComponent();
                    }

                    if (selection.HasAreaPostings)
                    {
                        builder.OpenComponent<ResultTableAreaPostings>(34);
                        builder.AddComponentParameter(35, "Selection", selection);
                        builder.CloseComponent();
                    }

                    // When a selection has no postings at all, a short text stands in for its
                    // tables.
                    if (selection.Postings.Count() == 0)
                    {
                        builder.OpenComponent<MudText>(36);
                        builder.AddComponentParameter(37, "Typo", Typo.body1);
                        builder.AddAttribute(38, "ChildContent", (RenderFragment)(empty => empty.AddContent(39, localizer["NoDataInTableYet"].Value)));
                        builder.CloseComponent();
                    }
                }
            }
            else if (Prerequisites != null)
            {
                // Reached only when Selections is null, which happens when MakeSelections returned
                // null.
                builder.OpenComponent<ResultTableStrings>(41);
                builder.AddComponentParameter(42, "Headers", Prerequisites.Item1);
                builder.AddComponentParameter(43, "Values", Prerequisites.Item2);
                builder.CloseComponent();
            }
            else
            {
                // Shown when neither a selection list nor a prerequisites table is available.
                builder.AddMarkupContent(40, "<h3>no selection made</h3>");
            }
        }


        protected override async Task OnParametersSetAsync()
        {
            // Without a project nothing is loaded and _oldTabletype stays unchanged, so loading
            // still happens on a later parameter set once a project exists.
            if (!projectService.HasProject) return;

            if (_oldTabletype != tableType)
            {

                // Clearing Selections and rendering first lets the page drop the old tables while
                // the new ones are being built.
                Selections = null;

                //Show loading untill table has changed
                await InvokeAsync(StateHasChanged);

                // Recorded before the build, so a parameter set arriving during the awaits with
                // the same value does not start a second load.
                _oldTabletype = tableType;

                // The localized table name is passed on to MakeSelections as the display name.
                string tableTypeStr = localizer[tableType];
                // Only the project's active versions are used. The null-conditional ToList keeps
                // the list null when the service returns null.
                Selections = tableService.MakeSelections(tableType, tableTypeStr, projectService.Project.ActiveVersions)?.ToList();
                // Cleared for every other table type, so stale prerequisites never outlive a route
                // change.
                Prerequisites = tableType == "prerequisites" ? MakeAlternativePrerequisitesTable(projectService.Project, localizer) : null;

                await InvokeAsync(StateHasChanged);
            }

        }


        /// <summary>
        /// Supplies the busy overlay shown while exporting.
        /// </summary>
        [CascadingParameter(Name = "MainLayout")] protected IShellControl mainLayout { get; set; }


        private async Task ExportToSpreadSheet()
        {

            // Shows an error instead of writing an empty file.
            if (Selections == null && Prerequisites == null)
            {
                Snackbar.Add(localizer["NothingSaved"], Severity.Error);
                return;
            }

            // Dehumanize Pascal-cases the label, so a label of "my project" with tableType
            // "costtypesperyear" gives "MyProject_costtypesperyear.xlsx". A null label gives
            // "_costtypesperyear.xlsx".
            string name = (projectService.Project.Label ?? "").Dehumanize() + "_" + tableType + ".xlsx";
            // The export work is passed as a delegate so the helper can run it inside its own busy
            // and error handling. Without selections, it exports a copy of the first table of an
            // LcDataSet built for this table type. The localized messages follow in this order:
            // progress, success, failure, problem prefix with a trailing space, and a question
            // about opening the file.
            await exportHelper.RunAsync(
                name,
                 () => Selections != null ? spreadsheetService.ExportSelections(Selections, Localize)
                     : spreadsheetService.ExportTables([LcDataSet.Create(projectService.Project, tableType).Tables[0].Copy()], Localize),
                localizer["ExportingToSpreadsheet"],
                localizer["SpreedsheetWasSaved"],
                localizer["SpreadsheetWasNotSaved"],
                 localizer["ProblemCreatingSpreadsheet"] + ' ',
                 localizer["WouldYouLikeToViewTheSavedFile"],
                 openDialogTitle: LcConstants.AppNameAndVersion,
                 showBusy: msg => mainLayout.ShowBuzyOverlay(msg),
                 hideBusy: () => mainLayout.HideBuzyOverlay(),
                 Localize);

        }

        /// <summary>
        /// Passed as a callback so the spreadsheet service and export helper can translate their
        /// own texts.
        /// </summary>
        private string Localize(string mess) => localizer[mess];

        #region Service Injection
        [Inject] private ExportAndOpenHelper exportHelper { get; set; }
        [Inject] private TableService tableService { get; set; }
        [Inject] private IClipboardService clipboardService { get; set; }
        [Inject] private ISpreadsheetService spreadsheetService { get; set; }
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; } = default!;
        /// <summary>
        /// Provides the tooltip delay and the ActiveMemento that is cleared on initialization.
        /// </summary>
        [Inject] private AppState appState { get; set; } = default!;

        [Inject] IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] LcProjectService projectService { get; set; }

        #endregion Service Injection


        /// <summary>
        /// Returns true unless the user cancels. Escape closes the dialog, which counts as a
        /// cancel.
        /// </summary>
        private async Task<bool> OpenDialog(string title, string body)
        {

            var parameters = new DialogParameters
            {
                { "TheMarkDown", body }
            };

            // Abstract the options into a DialogOptions instance (optional)
            var options = new DialogOptions { CloseOnEscapeKey = true };
            var dialog = await DialogService.ShowAsync<DialogMarkdownConfirm>(title, parameters, options);
            // Awaiting Result waits until the dialog has been closed.
            var result = await dialog.Result;
            return !result.Canceled;
        }

        protected override async Task OnInitializedAsync()
        {
            // Resets the shared ActiveMemento whenever this page is initialized.
            appState.ActiveMemento = null;
            await base.OnInitializedAsync();
        }


        /// <summary>
        /// Builds a table whose first column holds the version label, followed by one percentage
        /// column for each development coefficient that a flat in the project actually uses.
        /// </summary>
        private static Tuple<List<string>, List<string[]>> MakeAlternativePrerequisitesTable(LcProject project, IStringLocalizer localizer)
        {
            List<string> columns = new();
            List<string[]> rows = new();
            columns.Add(localizer["version"]);

            //Get the indexing of developmentsset used in the project
            List<string> usedRates = project.Versions.FlatsUnfiltered.GroupBy(x => x.Indexdevelopment).Select(grp => grp.First().Indexdevelopment).ToList();
            // The first development set serves as the reference for which columns exist and in
            // what order.
            LcNode[] coefficients = project.DevelopmentSets.Children[0].Children.Where(c => usedRates.Contains(c.Name)).ToArray();
            foreach (LcNode child in coefficients)
            {
                // The header is the localized text of the label with " %" appended.
                columns.Add(localizer[child.Label + " %"]);
            }

            //Loop alternatives
            foreach (var child in project.Versions.Children)
            {
                // Each version has its own development set, which is looked up by the name the
                // version stores.
                LcDevelopmentSet set = (LcDevelopmentSet)child.Project.DevelopmentSets.GetChildByName(child.DevelopmentSet)!;

                List<string> row = new();
                row.Add(child.Label);

                // One cell is written per coefficient, so each row stays aligned with the headers.
                // An empty string fills the cell when this set lacks that coefficient.
                for (var i = 0; i < coefficients.Count(); i++)
                {
                    var rate = (LcDevelopment)set.GetChildByName(coefficients[i].Name);
                    if (rate != null)
                    {
                        // The value of the first child is shown as the rate, formatted with "N" in
                        // LccCulture, which adds group separators and the culture's default number
                        // of decimals.
                        var perc = rate.Children.FirstOrDefault().Value;
                        row.Add(perc.ToString("N", LccCulture.Culture));
                    }
                    else
                    {
                        row.Add(string.Empty);
                    }
                }
                // Each version adds exactly one row, in the order the versions appear in the
                // project.
                rows.Add(row.ToArray());
            }
            return Tuple.Create(columns, rows);
        }
    }


}
