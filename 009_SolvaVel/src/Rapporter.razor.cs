/*
 * Drives the report editor page, where the user picks a report of the loaded project, switches
 * catalogue sections on and off in it, edits its header image and text sections, and saves the
 * included sections as a PDF. OnParametersSet resolves the report from the route and resets a body
 * gate, and OnAfterRenderAsync opens that gate so the sections render on a second pass, after a
 * progress bar. For export, the included sections are collected in group order and the chart views
 * are run. Their chart requests go to the HiddenChartHarvester rendered in the body, and a
 * TaskCompletionSource completed by OnHarvested brings the pictures back. Each section then
 * becomes PDF blocks, with dashboards composed as SVG and rasterised. The _exporting flag stops a
 * second export from starting while one is running and disables the PDF button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Humanizer;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

using LcModel;

using LcServices;

using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Resources.ResourceFiles;
using AlvaNor.Services;
using LcViews;

using PdfMaker;

namespace LcComponents;

/// <summary>
/// A menu picks the report, the body below shows the toggleable report
/// sections of the catalogue. With no report in the project this view shows
/// a not-found notice. If there is one report, that is the report. If there
/// are more, the menu chooses.
/// </summary>
[Route("/rapporter")]
[Route("/rapporter/{ReportId}")]
public class Rapporter : ComponentBase
{
    [Inject]
    IDialogService DialogService { get; set; } = null!;
    [Inject]
    AlvaNor.Services.IDashboardService dashboardService { get; set; } = null!;
    [Inject]
    iSvgService svgService { get; set; } = null!;
    [Inject]
    ILcFileHandlingService fileHandling { get; set; } = null!;
    [Inject]
    ExportAndOpenHelper exportHelper { get; set; } = null!;
    [Inject]
    IHostCapabilities hostCapabilities { get; set; } = null!;
    [Inject]
    ViewCatalogService catalog { get; set; } = null!;
    [Inject]
    NavigationManager nav { get; set; } = null!;
    [Inject]
    AppState appState { get; set; } = null!;
    [Inject]
    IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; } = null!;
    [Inject]
    IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject]
    ILcFactoryService factoryService { get; set; } = null!;
    [Inject]
    LcProjectService projectService { get; set; } = null!;
    /// <summary>
    /// Cascaded from the layout and may be null; the export only reaches it through
    /// null-conditional calls to show and hide the busy overlay.
    /// </summary>
    [CascadingParameter(Name = "MainLayout")]
    private IShellControl? mainLayout { get; set; }

    /// <summary>
    /// Filled by the second route. It is matched through ProjectRoutes.FindReport, and a missing or
    /// unmatched value falls back to the first report.
    /// </summary>
    [Parameter]
    public string? ReportId { get; set; }


    /// <summary>
    /// Set only in OnParametersSet. It is null when no project is loaded or the project has no
    /// reports, and the body, whose handlers use ThisReport!, is only built when it is non-null.
    /// </summary>
    LcReport? ThisReport;

    /// <summary>
    /// Read through projectService on each access, so the page follows whatever project the service
    /// currently holds.
    /// </summary>
    LcProject? Project => projectService.Project;
    /// <summary>
    /// Builds a new list on every access from the LcReport children of Project.Reports, in child
    /// order. It is empty with no project or when Reports is not an LcNode, so counts taken after a
    /// deletion already see the removal.
    /// </summary>
    private List<LcReport> Reports =>
        projectService.HasProject
            ? (Project!.Reports as LcNode)?.Children.OfType<LcReport>().ToList() ?? []
            : [];

    /// <summary>
    /// The section groups of the report catalogue, in report order.
    /// </summary>
    private static readonly string[] GroupOrder =
    [
        "reportsectiongroup_general",
        "reportsectiongroup_texts",
        "reportsectiongroup_charts",
        "reportsectiongroup_tables",
    ];

    /// <summary>The order of the report templates in the menu.</summary>
    private static readonly string[] TemplateOrder =
    [
        "standardemptyreport",
        "litereport",
        "standardfullreport",
    ];

    /// <summary>Templates not offered in the menu.</summary>
    private static readonly string[] HiddenTemplates = ["dashboardreport"];

    // ide-accept float:Form: pick a section group
    private IEnumerable<LcNode> Groups =>
        (Project!.ReportSections?.Children ?? [])
        .Where(g => g.Name?.StartsWith("reportsectiongroup_") == true)
        .OrderBy(g =>
        {
            // Sorts by position in GroupOrder; a name not listed gets GroupOrder.Length (4),
            // placing it after tables (3). OrderBy is stable, so several unlisted groups keep
            // their XML order.
            var i = Array.IndexOf(GroupOrder, g.Name);
            return i < 0 ? GroupOrder.Length : i;  // other, if one is added to the XML
        });

    /// <summary>The group's catalogue sections. Only those relevant for the project type.</summary>
    private IEnumerable<LcNode> CatalogSections(LcNode group) =>
        group.Children.Where(
            c => c is LcReportSection or LcGhostNode
                && (c is not LcReportSection s || s.IsRelevantForProjectType));

    /// <summary>
    /// Clears the shared ActiveMemento once, when this component instance is created, not on each
    /// parameter change.
    /// </summary>
    protected override void OnInitialized() =>
        appState.ActiveMemento = null;

    // ide-accept float:Form: set the report
    protected override void OnParametersSet()
    {
        // Without a project the report is cleared, so the render shows the no-project alert and
        // the after-render hook returns at once.
        if (!projectService.HasProject)
        {
            ThisReport = null;
            return;
        }

        // A null from FindReport (no id, or no match) falls back to the first report in project
        // order. With no reports the result is null and the NotFoundNotice is drawn.
        ThisReport = ProjectRoutes.FindReport(Project!, ReportId) ?? Reports.FirstOrDefault();
        // Published to the project service on every parameter set, including a null report.
        projectService.SetRouteSelection(report: ThisReport);
        // Names of catalogue sections whose parent is the texts group, recomputed each time.
        // TextSections picks the report's children by these names.
        _textNames = (Project!.ReportSections?.Flats ?? [])
            .Where(s => s.Parent?.Name == "reportsectiongroup_texts")
            .Select(s => s.Name).ToList()!;
        // The body gate is reset only when the report instance changes, so a re-render with the
        // same report keeps the body on screen.
        if (ThisReport != _shownReport)
        {
            _shownReport = ThisReport;
            _bodyReady = false;   // a new report gets a readable body once
        }
    }

    /// <summary>
    /// The report the body gate was last reset for, compared by reference.
    /// </summary>
    private LcReport? _shownReport;
    /// <summary>
    /// While false, BuildRenderTree draws the toolbar and a progress bar instead of the harvester
    /// and the paper.
    /// </summary>
    private bool _bodyReady;
    /// <summary>
    /// Empty until the first parameter set, so TextSections matches nothing before then.
    /// </summary>
    private List<string> _textNames = new();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Returns when the body is already open or there is nothing to show, so each report change
        // causes exactly one extra render.
        if (_bodyReady || !projectService.HasProject || ThisReport == null)
        {
            return;
        }
        await Task.Delay(1);   // let the page render before the body
        // The flag is set before StateHasChanged, so the render it triggers builds the body and
        // the next OnAfterRenderAsync returns at the guard instead of looping.
        _bodyReady = true;
        StateHasChanged();
    }

    /// <summary>The report's text and image sections.</summary>
    private IEnumerable<LcNode> TextSections() =>
        ThisReport!.Children.Where(c => _textNames.Contains(c.Name!));

    // ide-accept float:Form: a catalog section's report section, if it has one
    private LcNode? InReport(LcNode catalogSection)
        => ThisReport!.Children.FirstOrDefault(c => c.Name == catalogSection.Name);

    // ide-accept float:Form: turn a section on / off
    private void Toggle(LcNode catalogSection, bool on)
    {
        // A section already in the report only has its Include flipped. A missing one is cloned
        // from the catalogue when switched on and ignored when switched off, so switching off
        // never removes a section or its settings.
        var section = InReport(catalogSection);
        if (section == null)
        {
            if (on)
            {
                factoryService.AddCloneToParent(catalogSection, ThisReport!);
            }
        }
        else
        {
            section.Include = on;
        }
    }

    /// <summary>
    /// Used for text sections, which always exist in the report, so no clone is ever needed here.
    /// </summary>
    private void SetInclude(LcNode section, bool on) => section.Include = on;

    // ide-accept float:Form: a new report section, not yet chosen
    private void AddClone(LcNode catalogSection) =>
        factoryService.AddCloneToParent(catalogSection, ThisReport!);

    // ide-accept float:Form: delete a text or image section
    private void DeleteSection(LcNode section) => ThisReport!.DeleteChild(section);

    // ide-accept float:Form: switch between reports
    private void GoToReport(LcReport report) =>
        nav.NavigateTo(ProjectRoutes.Report(report), replace: false);

    /// <summary>The report templates the masters define, in report order.</summary>
    private IEnumerable<LcReport> ReportTemplates =>
        ((projectService.MasterProject?.Reports as LcNode)?.Children.OfType<LcReport>()
            ?? Array.Empty<LcReport>())
        .Where(r => !HiddenTemplates.Contains(r.Name))
        .OrderBy(r =>
        {
            // Same ordering rule as the groups: templates not in TemplateOrder sort after the
            // listed ones, and HiddenTemplates has already dropped dashboardreport.
            var i = Array.IndexOf(TemplateOrder, r.Name);
            return i < 0 ? TemplateOrder.Length : i;
        });
    // ide-accept float:Form: a new report of an own ident
    private async Task NewReport(LcReport template)
    {
        // The dialog opens with the template's label as the suggested title.
        var title = new DialogParameters<EditTextDialog>
        {
            { x => x.CurrentText, template.Label }
        };
        // The outer await shows the dialog and returns its reference; the inner await waits for
        // the dialog to close.
        var result = await (await DialogService.ShowAsync<EditTextDialog>(
            localizer["NewReport"], title)).Result;
        // A null result, a cancel, non-string data or a blank label all leave the project
        // unchanged.
        if (result == null || result.Canceled
            || result.Data is not string label || string.IsNullOrWhiteSpace(label))
        {
            return;
        }
        // The clone is appended under Project.Reports and used as the new report.
        var report = (LcReport)factoryService.AddCloneToParent(template, Project!.Reports)!;
        Project!.EnsureIdentities();   // an old template may lack idents
        // The clone gets a fresh random name, so it is not named like its template or other clones
        // of it.
        SetOwnName(report, label);
        // Navigation runs OnParametersSet again, which selects the new report and reopens the body
        // gate.
        nav.NavigateTo(ProjectRoutes.Report(report), replace: false);
    }

    // ide-accept float:Form: the report's label, and its own ident
    private async Task RenameReport()
    {
        // Does nothing when no report is shown.
        if (ThisReport == null)
        {
            return;
        }
        var title = new DialogParameters<EditTextDialog>
        {
            { x => x.CurrentText, ThisReport.Label }
        };
        var result = await (await DialogService.ShowAsync<EditTextDialog>(
            localizer["RenameReport"], title)).Result;
        if (result == null || result.Canceled
            || result.Data is not string label || string.IsNullOrWhiteSpace(label))
        {
            return;
        }
        // Renaming sets the trimmed label and also replaces Name with a new random ident.
        SetOwnName(ThisReport, label);
    }

    private static void SetOwnName(LcReport report, string label)
    {
        // The GUID in "N" format is 32 hex digits without hyphens; the first 8 are kept, giving
        // names like report-3f2a9c1b.
        report.Name = "report-" + Guid.NewGuid().ToString("N")[..8];
        // Callers reject whitespace-only labels before this point, so the trimmed label is never
        // empty.
        report.Label = label.Trim();
    }

    // ide-accept float:Form: delete the report. Always keep the last one.
    private async Task DeleteReport()
    {
        // With one report or none the delete is refused, so a project keeps at least one report;
        // the menu item is disabled by the same count.
        if (ThisReport == null || Reports.Count <= 1)
        {
            return;
        }
        // The report's label fills the placeholder of the localized confirmation text.
        var body = new DialogParameters<DialogConfirm>
        {
            { x => x.Body, string.Format(localizer["DeleteReportConfirm"], ThisReport.Label) }
        };
        var result = await (await DialogService.ShowAsync<DialogConfirm>(
            localizer["DeleteReport"], body)).Result;
        if (result == null || result.Canceled)
        {
            return;
        }
        // ThisReport still refers to the deleted report until the navigation below runs
        // OnParametersSet.
        var report = ThisReport;
        Project!.Reports.DeleteChild(report);
        // Reports is recomputed after the deletion and is non-empty, because the guard required at
        // least two before it.
        nav.NavigateTo(ProjectRoutes.Report(Reports.First()), replace: false);
    }

    /// <summary>The report's header section, if it has one.</summary>
    private LcReportSection? HeaderSection =>
        ThisReport?.Children.OfType<LcReportSection>()
            .FirstOrDefault(s => s.Type == "header");

    /// <summary>
    /// The header's image as an image source: the stored image first, else
    /// the drawing rendered as PNG. Else nothing.
    /// </summary>
    private string? HeaderImageSrc(LcReportSection section)
    {
        // The first image sub-section that yields either a stored-image source or a drawing wins.
        // Sub-sections with neither are skipped.
        foreach (var image in section.Children.OfType<LcReportImageSubSection>())
        {
            if (ReportImages.Src(image) is { } fromFile)
            {
                return fromFile;
            }
            if (image.Svg is { } outerSvg)
            {
                // The drawing's outer XML becomes a base64 PNG with its data header, so it can be
                // used as an img src directly.
                return svgService.SvgToBase64Png(outerSvg.OuterXml, includeDataHeader: true);
            }
        }
        return null;
    }

    /// <summary>The section's image, for the PDF.</summary>
    private byte[]? HeaderImageBytes(LcReportSection section)
    {
        // The PDF counterpart of HeaderImageSrc, with the same first-match rule, preferring raw
        // bitmap bytes over the drawing.
        foreach (var image in section.Children.OfType<LcReportImageSubSection>())
        {
            if (image.BitmapBytes is { } bitmap)
            {
                return bitmap;
            }
            if (image.Svg is { } outerSvg)
            {
                return svgService.BytesFromSvg(outerSvg);
            }
        }
        return null;
    }

    /// <summary>
    /// Only "left" and "right" map through; any other Code, null included, centres. The same Code
    /// is passed to the PDF maker as the header alignment.
    /// </summary>
    private static string HeaderAlignCss(LcReportSection section) =>
        section.Code switch { "left" => "left", "right" => "right", _ => "center" };

    /// <summary>Pick the header image. Keep it with the file it came from.</summary>
    private async Task ChooseHeaderImage(LcReportSection section)
    {
        // The picker is limited to these extensions and returns null when the user cancels.
        var file = await fileHandling.OpenBytesAsync([".png", ".jpg", ".jfif", ".gif"]);
        if (file == null)
        {
            return;
        }
        foreach (var image in section.Children.OfType<LcReportImageSubSection>())
        {
            // Every image sub-section of the header receives the same data URL built from the
            // file's name and bytes.
            image.ImageData = ReportImages.DataUrl(file.Name, file.Data);
        }
    }

    /// <summary>
    /// Decides whether the delete button is shown. Only stored base64 image data counts, not a
    /// drawing.
    /// </summary>
    private static bool HasOwnHeaderImage(LcReportSection section) =>
        section.Children.OfType<LcReportImageSubSection>()
            .Any(c => !string.IsNullOrEmpty(c.ImageBase64Data));

    /// <summary>Remove the header's own image.</summary>
    private void ClearHeaderImage(LcReportSection section)
    {
        foreach (var image in section.Children.OfType<LcReportImageSubSection>())
        {
            // Mirrors ChooseHeaderImage, which writes all image sub-sections, by clearing
            // ImageData on all of them.
            image.ImageData = null;
        }
    }
    /// <summary>
    /// Maps group names to localizer keys. An unknown group uses its own name as the key, and a
    /// null name becomes an empty key.
    /// </summary>
    private static string GroupTitleKey(string? groupName) => groupName switch
    {
        "reportsectiongroup_general" => "General",
        "reportsectiongroup_texts" => "UserTextAndImages",
        "reportsectiongroup_tables" => "Tables",
        "reportsectiongroup_charts" => "Figures",
        _ => groupName ?? "",
    };

    // =====================================================================
    // Layout: the toolbar, the header and the report's sections.
    // =====================================================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Three outcomes: an alert without a project, a not-found notice without a report,
        // otherwise the toolbar followed by the gated body. The sequence numbers are fixed
        // literals, distinct for each call site, as Blazor's diffing needs.
        if (!projectService.HasProject)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Class", "ma-4");
            builder.AddComponentParameter(3, "ChildContent",
                (RenderFragment)(b => b.AddContent(0, localizer["NoProjectLoaded"].Value)));
            builder.CloseComponent();
            return;
        }
        if (ThisReport == null)
        {
            builder.OpenComponent<NotFoundNotice>(4);
            builder.AddComponentParameter(5, "What", localizer["Report"].Value);
            // Points back at this page's route without a report id.
            builder.AddComponentParameter(6, "BackTo", "rapporter");
            builder.AddComponentParameter(7, "BackLabel", localizer["Reports"].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudToolBar>(8);
        // Keeps the toolbar stuck under the app bar and stacked above the paper while the page
        // scrolls.
        builder.AddComponentParameter(9, "Style",
            "position:sticky;top:var(--mud-appbar-height);z-index:10;background-color:var(--mud-palette-background)");
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // The toolbar is emitted before this gate, so the report menu works while the body is
        // still waiting.
        if (!_bodyReady)
        {
            builder.OpenComponent<MudProgressLinear>(11);
            builder.AddComponentParameter(12, "Indeterminate", true);
            builder.AddComponentParameter(13, "Color", Color.Secondary);
            builder.AddComponentParameter(14, "Class", "ma-4");
            builder.CloseComponent();
            return;
        }

        // Always present with the body. Its Requests are null except while an export waits for
        // pictures, and its Harvested callback completes that wait.
        builder.OpenComponent<HiddenChartHarvester>(15);
        builder.AddComponentParameter(16, "Requests", _harvestRequests);
        builder.AddComponentParameter(17, "Harvested",
            EventCallback.Factory.Create<IReadOnlyDictionary<string, string>>(this, OnHarvested));
        builder.CloseComponent();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "mx-auto mb-8");
        builder.AddAttribute(20, "style", "max-width:1123px");
        builder.OpenComponent<MudPaper>(21);
        builder.AddComponentParameter(22, "Class", "pa-8");
        builder.AddComponentParameter(23, "Elevation", 1);
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)RenderPaper);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderToolbar(RenderTreeBuilder b)
    {
        // The report selector appears only when there is more than one report; with a single
        // report there is nothing to switch to.
        if (Reports.Count > 1)
        {
            b.OpenComponent<MudSelect<LcReport>>(0);
            b.AddComponentParameter(1, "Value", ThisReport);
            // Choosing a report navigates instead of setting ThisReport, so the route stays the
            // single source of the selection.
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<LcReport>(this, GoToReport));
            b.AddComponentParameter(3, "Dense", true);
            // Items and the selected value are shown by Label; a null report shows nothing.
            b.AddComponentParameter(4, "ToStringFunc", (Func<LcReport?, string?>)(r => r?.Label));
            b.AddComponentParameter(5, "Variant", Variant.Text);
            b.AddComponentParameter(6, "Class", "ml-4");
            b.AddComponentParameter(7, "Style", "max-width:18rem");
            b.AddComponentParameter(8, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var report in Reports)
                {
                    items.OpenComponent<MudSelectItem<LcReport>>(0);
                    items.AddComponentParameter(1, "Value", report);
                    items.AddComponentParameter(2, "ChildContent",
                        (RenderFragment)(text => text.AddContent(0, report.Label)));
                    items.CloseComponent();
                }
            }));
            b.CloseComponent();
        }

        b.OpenComponent<HelpBubble>(9);
        b.AddComponentParameter(10, "Id", "rapport-menu");
        b.AddComponentParameter(11, "Title", "Rapportmenuen");
        b.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderReportMenu);
        b.CloseComponent();

        b.OpenComponent<HelpBubble>(13);
        b.AddComponentParameter(14, "Id", "rapport-alternativvalg");
        b.AddComponentParameter(15, "Title", "Vælg alternativer");
        b.AddComponentParameter(16, "ChildContent", (RenderFragment)(inner =>
        {
            inner.OpenComponent<AlternativesSelectorButton>(0);
            inner.AddComponentParameter(1, "ForceReloadOnAlternativesSelect", true);
            inner.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<MudSpacer>(17);
        b.CloseComponent();

        // The PDF button is offered only when the host reports that reports are enabled.
        if (hostCapabilities.ReportsEnabled)
        {
            b.OpenComponent<HelpBubble>(18);
            b.AddComponentParameter(19, "Id", "rapport-pdf");
            b.AddComponentParameter(20, "Title", "Gem som PDF");
            b.AddComponentParameter(21, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenComponent<MudTooltip>(0);
                tip.AddComponentParameter(1, "Text", localizer["Action_SaveAsPdf"].Value);
                tip.AddComponentParameter(2, "Delay", appState.TootltipDelay);
                tip.AddComponentParameter(3, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudIconButton>(0);
                    button.AddComponentParameter(1, "Size", Size.Large);
                    button.AddComponentParameter(2, "Icon", Icons.Material.Filled.PictureAsPdf);
                    button.AddComponentParameter(3, "Color", Color.Secondary);
                    // Disabled while exporting. ExportPdf checks the same flag, so a click
                    // arriving before the re-render still returns at once.
                    button.AddComponentParameter(4, "Disabled", _exporting);
                    button.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportPdf));
                    button.CloseComponent();
                }));
                tip.CloseComponent();
            }));
            b.CloseComponent();
        }
    }

    private void RenderReportMenu(RenderTreeBuilder b)
    {
        b.OpenComponent<MudMenu>(0);
        b.AddComponentParameter(1, "Dense", true);
        b.AddComponentParameter(2, "Icon", Icons.Material.Filled.MoreVert);
        b.AddComponentParameter(3, "AnchorOrigin", Origin.BottomLeft);
        b.AddComponentParameter(4, "TransformOrigin", Origin.TopLeft);
        b.AddComponentParameter(5, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<HelpBubble>(0);
            menu.AddComponentParameter(1, "Id", "rapport-ny");
            menu.AddComponentParameter(2, "Title", "Ny rapport");
            menu.AddComponentParameter(3, "ChildContent", (RenderFragment)(templates =>
            {
                // One menu item for each template in ReportTemplates order; each OnClick captures
                // its own template.
                foreach (var template in ReportTemplates)
                {
                    templates.OpenComponent<MudMenuItem>(0);
                    templates.AddComponentParameter(1, "Icon", Icons.Material.Filled.AddCircle);
                    templates.AddComponentParameter(2, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => NewReport(template)));
                    templates.AddComponentParameter(3, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(0, localizer["NewReport"].Value);
                        text.AddContent(1, ": ");
                        text.AddContent(2, template.Label);
                    }));
                    templates.CloseComponent();
                }
            }));
            menu.CloseComponent();

            menu.OpenComponent<MudDivider>(4);
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(5);
            menu.AddComponentParameter(6, "Icon", Icons.Material.Filled.Edit);
            menu.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RenameReport));
            menu.AddComponentParameter(8, "ChildContent",
                (RenderFragment)(text => text.AddContent(0, localizer["RenameReport"].Value)));
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(9);
            menu.AddComponentParameter(10, "Icon", Icons.Material.Filled.Delete);
            // Disabled under the same rule DeleteReport enforces, so the last report cannot be
            // deleted.
            menu.AddComponentParameter(11, "Disabled", Reports.Count <= 1);
            menu.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteReport));
            menu.AddComponentParameter(13, "ChildContent",
                (RenderFragment)(text => text.AddContent(0, localizer["DeleteReport"].Value)));
            menu.CloseComponent();
        }));
        b.CloseComponent();
    }

    private void RenderPaper(RenderTreeBuilder b)
    {
        // HeaderSection searches the report's children on every access, so it is read once here
        // and the same instance is used.
        var header = HeaderSection;
        if (header != null)
        {
            b.OpenComponent<HelpBubble>(0);
            b.AddComponentParameter(1, "Id", "rapport-logo");
            b.AddComponentParameter(2, "Title", "Sidehovedet");
            b.AddComponentParameter(3, "ChildContent", HeaderFragment(header));
            b.CloseComponent();
        }

        b.OpenComponent<HelpBubble>(4);
        b.AddComponentParameter(5, "Id", "rapport-indhold");
        b.AddComponentParameter(6, "Title", "Rapportens afsnit");
        b.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderSections);
        b.CloseComponent();
    }

    /// <summary>The header's image, aligned as the section says, with its buttons.</summary>
    private RenderFragment HeaderFragment(LcReportSection header) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex align-center pb-2 mb-6");
        b.AddAttribute(2, "style", "border-bottom:1px solid var(--mud-palette-lines-default)");

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "flex-grow-1");
        b.AddAttribute(5, "style", "text-align:" + HeaderAlignCss(header));
        // Without an image source no img element is emitted, but the aligned div is still drawn.
        if (HeaderImageSrc(header) is { } src)
        {
            b.OpenElement(6, "img");
            b.AddAttribute(7, "src", src);
            b.AddAttribute(8, "style", "height:60px");
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenComponent<MudTooltip>(9);
        b.AddComponentParameter(10, "Text", localizer["SelectImage"].Value);
        b.AddComponentParameter(11, "Delay", appState.TootltipDelay);
        b.AddComponentParameter(12, "ChildContent", SmallIconButton(
            Icons.Material.Filled.Image,
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseHeaderImage(header))));
        b.CloseComponent();

        // The delete button is shown only when the header holds stored image data of its own.
        if (HasOwnHeaderImage(header))
        {
            b.OpenComponent<MudTooltip>(13);
            b.AddComponentParameter(14, "Text", localizer["Delete"].Value);
            b.AddComponentParameter(15, "Delay", appState.TootltipDelay);
            b.AddComponentParameter(16, "ChildContent", SmallIconButton(
                Icons.Material.Outlined.Delete,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearHeaderImage(header))));
            b.CloseComponent();
        }

        b.CloseElement();
    };

    private static RenderFragment SmallIconButton(string icon, EventCallback<MouseEventArgs> onClick) => b =>
    {
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", icon);
        b.AddComponentParameter(2, "Size", Size.Small);
        b.AddComponentParameter(3, "OnClick", onClick);
        b.CloseComponent();
    };

    private static void RenderGroupTitle(RenderTreeBuilder b, string title)
    {
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.h2);
        b.AddComponentParameter(2, "Class", "mt-6 mb-2");
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
        b.CloseComponent();

        b.OpenComponent<MudDivider>(4);
        b.AddComponentParameter(5, "Class", "mb-4");
        b.CloseComponent();
    }

    /// <summary>Each section group with its sections; the charts group starts with the dashboards.</summary>
    private void RenderSections(RenderTreeBuilder b)
    {
        // Sections are drawn in Groups order. OrderedOnSections follows the same order, so the PDF
        // matches the screen.
        foreach (var group in Groups)
        {
            // Before the charts group, the dashboards get their own title and one switch row per
            // dashboard name.
            if (group.Name == "reportsectiongroup_charts")
            {
                RenderGroupTitle(b, localizer["Dashboards"].Value);
                foreach (var name in DashboardSections.All)
                {
                    // Null when the report has no section of this dashboard yet; the switch then
                    // shows off.
                    var section = DashboardSections.InReport(ThisReport!, name);
                    var on = section?.Include ?? false;
                    var title = localizer[DashboardSections.TitleKey(name)].Value;

                    b.OpenElement(10, "div");
                    b.AddAttribute(11, "class", "d-flex align-center justify-end");
                    // Dashboards that are switched off are dimmed to 0.45 opacity instead of being
                    // hidden.
                    b.AddAttribute(12, "style", on ? "" : "opacity:0.45");
                    b.AddAttribute(13, "data-help-field", title);

                    b.OpenComponent<MudText>(14);
                    b.AddComponentParameter(15, "Typo", Typo.subtitle2);
                    b.AddComponentParameter(16, "Class", "mud-text-secondary");
                    b.AddComponentParameter(17, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                    b.CloseComponent();

                    b.OpenComponent<MudSwitch<bool>>(18);
                    b.AddComponentParameter(19, "Value", on);
                    b.AddComponentParameter(20, "ValueChanged",
                        EventCallback.Factory.Create<bool>(this, v => DashboardSections.Toggle(ThisReport!, name, v)));
                    b.AddComponentParameter(21, "Color", Color.Primary);
                    b.AddComponentParameter(22, "Size", Size.Small);
                    b.AddComponentParameter(23, "Class", "ml-2 mr-n2");
                    b.CloseComponent();

                    b.CloseElement();

                    // The content is rendered only for included dashboards, without a header row
                    // because the switch row above already titles it.
                    if (section != null && section.Include)
                    {
                        b.OpenComponent<HtmlReportSection>(24);
                        b.AddComponentParameter(25, "Section", section);
                        b.AddComponentParameter(26, "IsOn", true);
                        b.AddComponentParameter(27, "HeaderRow", false);
                        b.CloseComponent();
                    }
                }
            }

            // Every group, charts included, gets its own title; for charts it comes after the
            // dashboards block.
            RenderGroupTitle(b, localizer[GroupTitleKey(group.Name)].Value);

            // The texts group lists the report's own text and image sections, each deletable. Its
            // catalogue entries become add buttons, so the report can hold several sections of one
            // kind.
            if (group.Name == "reportsectiongroup_texts")
            {
                // Only report children whose names appear in _textNames, in the report's child
                // order.
                foreach (var section in TextSections())
                {
                    b.OpenComponent<HtmlReportSection>(30);
                    b.AddComponentParameter(31, "Section", section);
                    b.AddComponentParameter(32, "IsOn", section.Include);
                    b.AddComponentParameter(33, "OnToggle",
                        EventCallback.Factory.Create<bool>(this, on => SetInclude(section, on)));
                    b.AddComponentParameter(34, "Deletable", true);
                    b.AddComponentParameter(35, "OnDelete",
                        EventCallback.Factory.Create(this, () => DeleteSection(section)));
                    b.CloseComponent();
                }

                b.OpenComponent<HelpBubble>(36);
                b.AddComponentParameter(37, "Id", "rapport-tilfoej");
                b.AddComponentParameter(38, "Title", "Tilføj tekst og billeder");
                b.AddComponentParameter(39, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenElement(0, "div");
                    buttons.AddAttribute(1, "class", "d-flex justify-end gap-2 mb-2");
                    foreach (var catalogSection in CatalogSections(group))
                    {
                        buttons.OpenComponent<MudButton>(2);
                        buttons.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.AddCircle);
                        buttons.AddComponentParameter(4, "Size", Size.Small);
                        buttons.AddComponentParameter(5, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => AddClone(catalogSection)));
                        buttons.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0,
                            localizer[catalogSection.Name == "Illustration" ? "AddImageSection" : "AddTextSection"].Value)));
                        buttons.CloseComponent();
                    }
                    buttons.CloseElement();
                }));
                b.CloseComponent();
            }
            else
            {
                // In every other group there is one row per catalogue section. The report's copy
                // is shown when it exists, otherwise the catalogue section itself with IsOn false.
                foreach (var catalogSection in CatalogSections(group))
                {
                    var inReport = InReport(catalogSection);
                    b.OpenComponent<HtmlReportSection>(40);
                    b.AddComponentParameter(41, "Section", inReport ?? catalogSection);
                    b.AddComponentParameter(42, "IsOn", inReport?.Include ?? false);
                    b.AddComponentParameter(43, "OnToggle",
                        EventCallback.Factory.Create<bool>(this, on => Toggle(catalogSection, on)));
                    b.CloseComponent();
                }
            }
        }
    }

    // =====================================================================
    // Exporting: the report as a PDF. Charts are rendered by
    // HiddenChartHarvester. The rest comes from the same data the
    // screen uses.
    // =====================================================================

    private bool _exporting;
    /// <summary>
    /// Non-null only while an export is waiting for pictures; each render passes it to the
    /// harvester.
    /// </summary>
    private IReadOnlyList<ChartHarvestRequest>? _harvestRequests;
    /// <summary>
    /// A new source is created for each export that needs pictures.
    /// </summary>
    private TaskCompletionSource<IReadOnlyDictionary<string, string>>? _harvestTcs;

    private Task OnHarvested(IReadOnlyDictionary<string, string> pictures)
    {
        // TrySetResult ignores a callback when there is no source or the source is already
        // complete.
        _harvestTcs?.TrySetResult(pictures);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The report's included sections, in the order of the section groups.
    /// The charts group starts with the dashboards.
    /// </summary>
    private List<LcNode> OrderedOnSections()
    {
        // Follows RenderSections: dashboards ahead of the charts group, texts from the report,
        // other groups in catalogue order, always keeping only included sections.
        var result = new List<LcNode>();
        foreach (var group in Groups)
        {
            if (group.Name == "reportsectiongroup_charts")
            {
                // Included dashboards are placed ahead of the charts group's own sections.
                result.AddRange(DashboardSections.All
                    .Select(name => DashboardSections.InReport(ThisReport!, name))
                    .Where(s => s != null && s.Include)
                    .Cast<LcNode>());
            }
            // The texts group's catalogue entries only serve as templates for new sections, so the
            // report's text sections are taken and the catalogue step is skipped.
            if (group.Name == "reportsectiongroup_texts")
            {
                result.AddRange(TextSections().Where(s => s.Include));
                continue;
            }
            // Each catalogue section is mapped to its copy in the report; missing or excluded
            // copies are dropped.
            result.AddRange(CatalogSections(group)
                .Select(InReport)
                .Where(s => s != null && s.Include)
                .Cast<LcNode>());
        }
        return result;
    }

    /// <summary>
    /// A report section's type, or, for a ghost section, its name.
    /// </summary>
    private static string SectypeOf(LcNode section) =>
        section is LcGhostNode ? section.Name : section.Type;

    /// <summary>
    /// Section types that get chart pictures during export and become chart blocks in the PDF.
    /// </summary>
    private static bool IsChartType(string t) =>
        t is "charts" or "stacked" or "columns" or "lines" or "bubbles" or "rows";

    private string TitleOf(LcNode section)
    {
        // Dashboard titles come from the keys DashboardSections provides, not from child names.
        if (DashboardSections.IsDashboard(section.Name))
        {
            return localizer[DashboardSections.TitleKey(section.Name)];
        }
        // The key is the name of the section's first child. Else the
        // section's own name.
        var key = string.IsNullOrEmpty(section.FirstChild?.Name) ? section.Name : section.FirstChild!.Name!;
        // For example, "clientinformationghost" becomes "clientinformation"; Replace removes every
        // occurrence of "ghost", not only the ending.
        if (key.EndsWith("ghost"))
        {
            key = key.Replace("ghost", "");
        }
        return localizer[key];
    }

    /// <summary>
    /// The section's view and one run of it, the transpose applied. Null
    /// if the section maps to no view.
    /// </summary>
    private (ReportViewMap.Entry Entry, ViewDefinition View, ViewResult Result)? RunView(LcNode section)
    {
        // The knowledge name is the first child's name of the base section, or of the section
        // itself. If that is null, the catalogue section with the same name supplies its first
        // child's name.
        var knowledgeName = (section.BasedOnOrSelf ?? section).FirstChild?.Name
            ?? Project!.ReportSections?.Flats
                .FirstOrDefault(s => s.Name == section.Name)?.FirstChild?.Name;
        // The name is mapped to an entry and the entry's ViewId to a view; if either is missing
        // the section has no run.
        var entry = ReportViewMap.Find(knowledgeName);
        var view = catalog.ById(entry?.ViewId);
        if (entry == null || view == null)
        {
            return null;
        }
        // The view's parameter is resolved from the entry, the project and the options the
        // catalogue offers for this view.
        var param = ReportViewMap.ResolveParameter(entry, Project!, catalog.ParameterOptions(view));
        var result = catalog.Run(view, param);
        // Transposing happens only on a successful run. The with-expressions build copies in which
        // every panel's table is transposed.
        if (entry.Transpose && result.Ok)
        {
            var transposed = result with
            {
                Panels = [.. result.Panels.Select(p => p with { Table = ReportViewMap.Transpose(p.Table) })]
            };
            result = transposed;
        }
        return (entry, view, result);
    }

    /// <summary>
    /// Exports the report as a PDF. The chart pictures are harvested first,
    /// then each section becomes one block of the PDF.
    /// </summary>
    private async Task ExportPdf()
    {
        // Prevents a second export while one is running, and does nothing without a report.
        if (_exporting || ThisReport == null)
        {
            return;
        }
        // The flag is set before the first await, and the finally block clears it even when the
        // export throws.
        _exporting = true;
        try
        {
            // This order becomes the PDF's block order. Each index i is the key in runs and the
            // prefix of its picture keys.
            var sections = OrderedOnSections();

            // The runs of the chart sections, and the chart pictures to
            // harvest, also those the dashboards compose.
            var runs = new Dictionary<int, (ReportViewMap.Entry Entry, ViewDefinition View, ViewResult Result)>();
            // Chart requests are keyed "section:panel", so panel 0 of the section at index 3 is
            // "3:0"; dashboard pictures use keys like "3:npv".
            var requests = new List<ChartHarvestRequest>();
            for (var i = 0; i < sections.Count; i++)
            {
                // Dashboards run no view here; their picture requests come from
                // AddDashboardRequests.
                if (SectypeOf(sections[i]) == "dashboard")
                {
                    AddDashboardRequests(requests, sections[i], i);
                    continue;
                }
                if (!IsChartType(SectypeOf(sections[i])))
                {
                    continue;
                }
                var run = RunView(sections[i]);
                // A section without a successful run gets no entry in runs, so the default case of
                // AddSectionBlocksAsync writes nothing for it.
                if (run is not { Result.Ok: true })
                {
                    continue;
                }
                runs[i] = run.Value;
                for (var p = 0; p < run.Value.Result.Panels.Count; p++)
                {
                    // One request per panel, each asking for a 1500 by 650 picture with the view's
                    // option, the panel table, its colours and the catalogue locale.
                    requests.Add(new ChartHarvestRequest(
                        $"{i}:{p}", run.Value.View.Option ?? "",
                        run.Value.Result.Panels[p].Table,
                        catalog.ColorsFor(run.Value.Result.Panels[p].Table), catalog.Locale, 1500, 650));
                }
            }
            // When no chart is needed this empty map is used and the harvester round trip is
            // skipped.
            IReadOnlyDictionary<string, string> pictures = new Dictionary<string, string>();
            if (requests.Count > 0)
            {
                // Continuations run asynchronously, so the code after the await does not run
                // inline inside OnHarvested's TrySetResult while the harvester's callback is still
                // in progress.
                _harvestTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
                _harvestRequests = requests;
                // The re-render passes the requests to the harvester, which renders the charts and
                // reports them through OnHarvested.
                StateHasChanged();
                pictures = await _harvestTcs.Task;
                // Clearing the requests lets the next render stop harvesting.
                _harvestRequests = null;
            }

            // The blocks of each section, in the report's own order.
            var blocks = new List<ReportBlock>();
            for (var i = 0; i < sections.Count; i++)
            {
                var inner = new List<ReportBlock>();
                // Each section fills its own list first, so a section that yields nothing adds no
                // empty SectionBlock.
                await AddSectionBlocksAsync(inner, sections[i], i, runs, pictures);
                if (inner.Count > 0)
                {
                    blocks.Add(new SectionBlock(inner));
                }
            }
            // Null when the report has no header section or the header has no image.
            var headerImage = HeaderSection is { } header ? HeaderImageBytes(header) : null;
            // The footer holds the project date (today when unset) as a culture short date, then
            // the owner and the label, with empty strings for missing values.
            string[] footer = [(Project!.Date ?? DateTime.Today).ToShortDateString(), Project.Owner ?? "", Project.Label ?? ""];
            // Humanizer's Dehumanize drops spaces into PascalCase, so a project "Mit hus" and a
            // report "Lite rapport" give MitHus_LiteRapport.pdf.
            var file = $"{(Project.Label ?? "").Dehumanize()}_{(ThisReport.Label ?? "").Dehumanize()}.pdf";
            // The helper receives the file name, a factory that builds the PDF bytes, the
            // localized status texts, and busy-overlay callbacks that do nothing when there is no
            // layout.
            await exportHelper.RunAsync(
                file,
                () => PdfMaker.NewReportPdf.Make(
                    blocks, footer, catalog.Locale,
                    headerImage, HeaderSection?.Code,
                    $"{localizer["Info_ReportMadeWith"]} {LcConstants.AppNameAndVersion}"),
                localizer["ExportingReportAsPdf"], localizer["PdfWasSaved"], localizer["PdfWasNotSaved"],
                $"{localizer["ProblemCreatingPdf"]} ",
                localizer["WouldYouLikeToViewTheSavedFile"], localizer["OpenPdf"],
                showBusy: msg => mainLayout?.ShowBuzyOverlay(msg), hideBusy: () => mainLayout?.HideBuzyOverlay(),
                localize: key => localizer[key]);
        }
        finally
        {
            _exporting = false;
            // Cleared here as well, so the harvester stops even when the export fails.
            _harvestRequests = null;
        }
    }

    /// <summary>
    /// The chart pictures a dashboard section needs, added to the harvest
    /// requests.
    /// </summary>
    private void AddDashboardRequests(List<ChartHarvestRequest> requests, LcNode section, int index)
    {
        // Runs the view over the given versions and requests a picture of the first panel's table.
        // A missing view or a table without rows adds no request, so composing later reads null
        // for that key.
        void AddOne(string key, string viewId, IEnumerable<LcVersion> g, int w, int h)
        {
            var view = catalog.ById(viewId);
            if (view == null)
            {
                return;
            }
            var t = catalog.Run(view, g).Panels.FirstOrDefault()?.Table!;
            if (t == null || t.Rows.Count == 0)
            {
                return;   // nothing to show, nothing to leave a hole in the body
            }
            requests.Add(new ChartHarvestRequest(key, view.Option ?? "", t, catalog.ColorsFor(t), catalog.Locale, w, h));
        }

        // Only these two dashboards need harvested pictures; the maintenance dashboard is composed
        // from questions instead.
        switch (section.Name)
        {
            case "dashboard_compares":
                // At most the first five active versions are used, the same list for both charts.
                var active = Project!.ActiveVersions.OfType<LcVersion>().Take(5).ToList();
                // These keys ("index:npv", "index:gwp") are the ones ComposeDashboardsAsync reads
                // back.
                AddOne($"{index}:npv", "summednetpresentvalues", active, 1120, 256);
                AddOne($"{index}:gwp", "gwpsummed", active, 1120, 256);
                break;
            case "dashboard_alternatives":
                // The stacked view is run once, and its panels are then matched to versions by
                // title against the version's label, or its name when the label is null.
                var npv = catalog.ById("npvversionstacked");
                var panels = npv == null ? null : catalog.Run(npv);
                var versions = Project!.ActiveVersions.OfType<LcVersion>().ToList();
                // The key uses the version's position, so the third version in section 2 gives
                // "2:stacked_2". ComposeDashboardsAsync walks ActiveVersions in the same order, so
                // the keys line up.
                for (var v = 0; v < versions.Count; v++)
                {
                    var p = panels?.Panels.FirstOrDefault(
                        p => p.Title == (versions[v].Label ?? versions[v].Name));
                    // A version with no matching panel or an empty table gets no request, and its
                    // dashboard is composed with a null picture.
                    if (p != null && p.Table.Rows.Count > 0)
                    {
                        requests.Add(new ChartHarvestRequest(
                            $"{index}:stacked_{v}", npv!.Option ?? "", p.Table,
                            catalog.ColorsFor(p.Table), catalog.Locale,
                            1220, 512));
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The dashboards of a dashboard section, each as an SVG string, with
    /// the harvested chart pictures placed in them.
    /// </summary>
    private async Task<List<string>> ComposeDashboardsAsync(
        LcNode section, int index, IReadOnlyDictionary<string, string> pictures)
    {
        // One SVG string per dashboard; an unknown section name yields an empty list, so the PDF
        // then holds only its heading.
        var result = new List<string>();

        switch (section.Name)
        {
            case "dashboard_maintenance":
                // One dashboard per version from MaintenanceVersions, each with a rose chart built
                // from that version's LcQuestions, or from none when the version has no knowledge.
                foreach (var v in Dashboards.MaintenanceVersions(Project!))
                {
                    var svg = MaintenanceRoseChartRenderer.BuildStandaloneSvg(
                        v.Knowledge?.Flats.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>(),
                        localizer);
                    result.Add(await dashboardService.MakeMaintenanceDashboardSvgAsString(v, svg));
                }
                break;
            case "dashboard_compares":
                // The project gets a single compare dashboard; a picture missing from the map is
                // passed as null.
                result.Add(await dashboardService.MakeCompareDashboardSvgAsString(
                    Project!,
                    pictures.GetValueOrDefault($"{index}:npv"),
                    pictures.GetValueOrDefault($"{index}:gwp")));
                break;
            case "dashboard_alternatives":
                var versions = Project!.ActiveVersions.OfType<LcVersion>().ToList();
                // One dashboard per active version, each with its stacked picture when one was
                // harvested.
                for (var v = 0; v < versions.Count; v++)
                {
                    result.Add(await dashboardService.MakeVersionDashboardSvgAsString(
                        versions[v], pictures.GetValueOrDefault($"{index}:stacked_{v}")));
                }
                break;
        }
        return result;
    }

    private async Task AddSectionBlocksAsync(
        List<ReportBlock> blocks, LcNode section, int index,
        IReadOnlyDictionary<int, (ReportViewMap.Entry Entry, ViewDefinition View, ViewResult Result)> runs,
        IReadOnlyDictionary<string, string> pictures)
    {
        // Input-type sections read their fields from the base section; textarea and image sections
        // read the section itself.
        var s = section.BasedOnOrSelf ?? section;
        // SectypeOf makes ghost sections switch on their name and all others on their type.
        switch (SectypeOf(section))
        {
            // Project label as a level-1 heading, the owner as level 3 when set, then each
            // non-blank description line as a paragraph.
            case "projectinformationghost" or "title":
                blocks.Add(new HeadingBlock(1, Project!.Label ?? ""));
                if (!string.IsNullOrEmpty(Project!.Owner))
                {
                    blocks.Add(new HeadingBlock(3, Project!.Owner));
                }
                foreach (var line in (Project!.Description ?? "").Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // A line starting with "- " after its indent becomes a bullet: "  - roof"
                        // trims to "- roof" and becomes "• roof". Other lines are trimmed on both
                        // sides.
                        blocks.Add(new ParagraphBlock(line.TrimStart().StartsWith("- ")
                            ? "•" + line.TrimStart()[1..] : line.Trim()));
                    }
                }
                break;
            case "dashboard":
                // The heading is written first, then each composed SVG is rasterised at scale 1.5;
                // an SVG that yields no image is skipped.
                blocks.Add(new HeadingBlock(3, TitleOf(section)));
                foreach (var svg in await ComposeDashboardsAsync(section, index, pictures))
                {
                    var image = svgService.SvgToPng(svg, scale: 1.5f);
                    if (image != null)
                    {
                        blocks.Add(new ChartBlock(null, image));
                    }
                }
                break;
            case "input":
            case "clientinformationghost":
            case "projectcontactinformationghost":
                // Fields with non-empty text become label and value pairs; when none have text,
                // neither the heading nor the table is written.
                var pairs = s.Children.OfType<LcReportInputSubSection>()
                    .Where(f => !string.IsNullOrEmpty(f.Text))
                    .Select(f => (f.Label!, f.Text!)).ToList();
                if (pairs.Count > 0)
                {
                    blocks.Add(new HeadingBlock(3, TitleOf(section)));
                    blocks.Add(new KeyValueBlock(pairs));
                }
                break;
            case "output":
                foreach (var add in s.Children.OfType<LcReportOutputSubSection>())
                {
                    // Each output sub-section builds its XML content, and every top-level node is
                    // walked by AddOutputNode.
                    var nodes = add.CreateMyInformation()?.Nodes;
                    if (nodes != null)
                    {
                        foreach (System.Xml.XmlNode node in nodes)
                        {
                            AddOutputNode(blocks, node);
                        }
                    }
                }
                break;
            case "textarea":
                // Children are handled in order: input-area text becomes one paragraph per
                // non-blank line, and any other child with text becomes a level-3 heading.
                foreach (var child in section.Children)
                {
                    if (child is LcReportInputAreaSubSection)
                    {
                        foreach (var line in (child.Text ?? "").Split('\n'))
                        {
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                blocks.Add(new ParagraphBlock(line.Trim()));
                            }
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(child.Text))
                    {
                        blocks.Add(new HeadingBlock(3, child.Text.Trim()));
                    }
                }
                break;
            case "image":
                foreach (var image in section.Children.OfType<LcReportImageSubSection>())
                {
                    // The image's Text becomes the caption and its ImageScalePercent the size;
                    // images without usable bytes are skipped.
                    var bytes = ImageBytesForPdf(image);
                    if (bytes != null)
                    {
                        blocks.Add(new ImageBlock(bytes, image.Text, image.ImageScalePercent));
                    }
                }
                break;
            case "table":
                var tableRun = RunView(section);
                // A failed run or one without rows writes neither heading nor tables.
                if (tableRun is not { Result.Ok: true } || tableRun.Value.Result.RowCount == 0)
                {
                    break;   // nothing to show, nothing to leave a heading over
                }
                blocks.Add(new HeadingBlock(3, TitleOf(section)));
                foreach (var table in tableRun.Value.Result.Panels)
                {
                    blocks.Add(new TableBlock(table.Title, table.Table));
                }
                break;
            default:
                // Only chart types with a successful run from the first pass of the export get
                // here. Panels whose picture is missing or cannot be decoded are skipped, but the
                // heading stays.
                if (IsChartType(SectypeOf(section)) && runs.TryGetValue(index, out var run))
                {
                    blocks.Add(new HeadingBlock(3, TitleOf(section)));
                    for (var p = 0; p < run.Result.Panels.Count; p++)
                    {
                        // Same "section:panel" key as the request made in ExportPdf.
                        var image = PngBytes(pictures.GetValueOrDefault($"{index}:{p}"));
                        if (image != null)
                        {
                            blocks.Add(new ChartBlock(run.Result.Panels[p].Title, image));
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// An image section's bytes for the PDF: a bitmap as it is, a drawing
    /// rasterised to PNG. Else null.
    /// </summary>
    private byte[]? ImageBytesForPdf(LcNode node)
    {
        // Without bytes the result is null, and bytes whose header does not mention svg are
        // returned unchanged.
        var bytes = node.BitmapBytes;
        if (bytes == null)
        {
            return null;
        }
        if (node.Bitmapheader?.Contains("svg", StringComparison.OrdinalIgnoreCase) != true)
        {
            return bytes;
        }
        try
        {
            // SVG bytes are read as UTF-8 text and rasterised at scale 2; any exception during
            // this gives null, so the image is left out.
            return svgService.SvgToPng(System.Text.Encoding.UTF8.GetString(bytes), scale: 2f);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>A data url's bytes. Else null.</summary>
    private static byte[]? PngBytes(string? dataUrl)
    {
        // Only the text after the first comma is decoded; the part before it is not checked.
        var comma = dataUrl?.IndexOf(',') ?? -1;
        if (dataUrl == null || comma < 0)
        {
            return null;
        }
        try
        {
            return Convert.FromBase64String(dataUrl[(comma + 1)..]);
        }
        catch (FormatException)
        {
            // Text after the comma that is not valid base64 gives null.
            return null;
        }
    }

    /// <summary>
    /// One node of an output sub-section's content as PDF blocks. An image
    /// source becomes an image first. Headings and paragraphs become blocks,
    /// every other node is walked through.
    /// </summary>
    private static void AddOutputNode(List<ReportBlock> blocks, System.Xml.XmlNode node)
    {
        // Any element whose src attribute decodes as a data URL adds a full-size image block
        // before its own handling; text nodes have no attributes and skip this.
        if (node.Attributes?["src"]?.Value is { } src && PngBytes(src) is { } bytes)
        {
            blocks.Add(new ImageBlock(bytes, null, 100));
        }
        switch (node.Name)
        {
            case "h1" or "h2" or "h3" or "h4":
                var heading = node.InnerText.Trim();
                if (heading.Length > 0)
                {
                    // The level is read from the tag's digit, so for "h3" it is '3' - '0' = 3.
                    blocks.Add(new HeadingBlock(node.Name[1] - '0', heading));
                }
                break;
            // These elements become one paragraph of their whole inner text, and their children
            // are not walked, so an image inside a p adds no image block.
            case "li" or "b" or "p":
                var text = node.InnerText.Trim();
                if (text.Length > 0)
                {
                    blocks.Add(new ParagraphBlock(text));
                }
                break;
            default:
                // All other nodes are walked into. Text nodes have no children, so bare text
                // outside the listed elements produces nothing.
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    AddOutputNode(blocks, child);
                }
                break;
        }
    }
}
