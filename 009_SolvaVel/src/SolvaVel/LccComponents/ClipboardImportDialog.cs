/*
 * Lets the user bring tabular text in from the clipboard or a manual paste box, check how it was
 * parsed, and return a table of rows as the dialog result. After the first render, RepasteAsync
 * reads the clipboard into rawText, with a time limit. AnalyzeAsync then parses that text with the
 * current options. It lays a remembered mapping for the text's signature over the parse, then lays
 * the user's manual column choices over that, and stores the analysis and a preview. Rebuild turns
 * the analysis into the result that the Insert button returns. Changes to the parse settings
 * re-run the analysis, while changes to column targets or the GWP horizon only rebuild the result.
 * Submit saves the mapping to the persisted store so the next paste with the same signature reuses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorriLor.Ui;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SpreadsheetIO.Import;

namespace LcComponents;

/// <summary>
/// A Blazor dialog built with a hand-written render tree instead of Razor markup; it must be hosted
/// by MudBlazor's dialog service, which supplies the cascading MudDialog instance used to close it.
/// </summary>
public class ClipboardImportDialog : ComponentBase
{
    /// <summary>
    /// Caps only the rows shown in the preview table; the result is still built from every data
    /// row, so 500 pasted rows preview as 200 but insert as 500.
    /// </summary>
    private const int PreviewLimit = 200;

    public ClipboardImportDialog() { }

    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Inject] private HelpState norriLor { get; set; } = null!;
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPersistanceService persistance { get; set; } = null!;
    [Inject] private ImportAnalyzer analyzer { get; set; } = null!;
    [Inject] private AlvaNor.Services.IClipboardService clipboardService { get; set; } = null!;

    /// <summary>
    /// True while an analysis is running; it swaps the whole dialog body for a progress bar and
    /// disables re-paste and Insert.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Null before the first analysis and after a failed one; null or IsEmpty shows the
    /// empty-clipboard state instead of the preview.
    /// </summary>
    private ImportAnalysis? analysis;
    private LcBasicFieldsImportResult? result;
    /// <summary>
    /// The three override fields are null while auto-detection should decide. Once the user picks a
    /// value it stays set for the rest of the dialog, including later re-pastes and manual pastes.
    /// </summary>
    private DelimiterKind? delimiterOverride;
    private DecimalStyle? decimalOverride;
    private bool? headerOverride;
    /// <summary>
    /// The stored mapping matching the current signature, or null when there is none or it was
    /// forgotten in this session; it enables the forget button.
    /// </summary>
    private ImportMemoryEntry? rememberedEntry;

    private string rawText = "";
    private string manualText = "";
    /// <summary>
    /// Holds at most PreviewLimit rows copied from the last analysis.
    /// </summary>
    private List<string[]> previewRows = new();
    /// <summary>
    /// Starts on, so encoding repair is part of every analysis until the user turns it off.
    /// </summary>
    private bool repairMojibake = true;
    /// <summary>
    /// Only 1 and 50 are offered in the selector and accepted from memory; the default 1 is also
    /// treated as "not chosen" when a remembered entry is applied.
    /// </summary>
    private int gwpHorizon = 1;
    /// <summary>
    /// Column targets the user picked by hand, keyed by the column's Index. They are re-applied
    /// after every analysis so they win over detection and memory, and they are cleared whenever
    /// the text or delimiter changes, because the columns may no longer line up.
    /// </summary>
    private readonly Dictionary<int, ImportTarget> manualTargets = new();
    /// <summary>
    /// Persisted memory of past mappings. It is loaded in OnInitialized and written back on submit
    /// and forget.
    /// </summary>
    private ImportMemoryStore store = new();
    /// <summary>
    /// Signatures forgotten while this dialog is open; a match in the store for one of these is
    /// ignored for the rest of the session.
    /// </summary>
    private readonly HashSet<string> forgottenThisSession = new();

    // Timeout on the clipboard read. Browsers grant Ctrl+V only within a few
    // seconds of keydown, so a programmatic clipboard read after an unrelated
    // click can *pend forever* rather than reject.
    private static readonly TimeSpan ClipboardTimeout = TimeSpan.FromSeconds(4);

    /// <summary>The parse options the field controls currently describe.</summary>
    private ImportOptions CurrentOptions =>
        new(delimiterOverride, decimalOverride, headerOverride, repairMojibake, gwpHorizon);

    /// <summary>
    /// At least one column resolved to the Navn-slot. Required to insert.
    /// </summary>
    private bool HasNameColumn =>
        analysis is not null && analysis.Columns.Any(c => c.Target == ImportTarget.Name);

    /// <summary>
    /// Insert needs at least one built row, a Name column and no running analysis. For example, 10
    /// rows with no Name column keeps the button disabled.
    /// </summary>
    private bool CanInsert => result is { Rows.Count: > 0 } && HasNameColumn && !busy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer arguments throughout are Blazor sequence numbers; each call site must keep
        // its own fixed number so the renderer can diff frames, which is why one number is reused
        // inside loops.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(239, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(2);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Gutters", false);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        // While analysing, only the toolbar, a progress bar and a status text render; the early
        // return hides the previous preview so stale rows can't be edited.
        if (busy)
        {
            builder.OpenComponent<MudProgressLinear>(21);
            builder.AddComponentParameter(22, "Indeterminate", true);
            builder.AddComponentParameter(23, "Color", Color.Primary);
            builder.AddComponentParameter(24, "Class", "my-2");
            builder.CloseComponent();

            builder.OpenComponent<MudText>(26);
            builder.AddComponentParameter(27, "Typo", Typo.body2);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(text =>
                text.AddContent(29, (string)localizer["AnalyzingClipboard"])));
            builder.CloseComponent();
            return;
        }

        // With no usable text, whether from an empty clipboard, a timeout or a failed analysis,
        // the dialog offers a manual paste box as the way forward.
        if (analysis is null || analysis.IsEmpty)
        {
            builder.OpenComponent<MudAlert>(30);
            builder.AddComponentParameter(31, "Severity", Severity.Info);
            builder.AddComponentParameter(32, "Dense", true);
            builder.AddComponentParameter(33, "Class", "mb-2");
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(35, (string)localizer["ClipboardEmpty"])));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(37);
            builder.AddComponentParameter(38, "Lines", 6);
            builder.AddComponentParameter(39, "Variant", Variant.Outlined);
            // With Immediate off, the value is committed when the field loses focus rather than on
            // each keystroke, so a long paste triggers one analysis and not one per character.
            builder.AddComponentParameter(40, "Immediate", false);
            builder.AddComponentParameter(41, "Label", (string)localizer["PasteTextManually"]);
            builder.AddComponentParameter(42, "Value", manualText);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, OnManualTextAsync));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudAlert>(44);
        builder.AddComponentParameter(45, "Severity", Severity.Info);
        builder.AddComponentParameter(46, "Dense", true);
        builder.AddComponentParameter(47, "Class", "mb-2");
        builder.AddAttribute(48, "ChildContent", (RenderFragment)BuildDetectionAlert);
        builder.CloseComponent();

        // Shown only when the analysis reports repaired encoding, with an undo button that
        // re-analyses with repair off.
        if (analysis.MojibakeDetected)
        {
            builder.OpenComponent<MudAlert>(65);
            builder.AddComponentParameter(66, "Severity", Severity.Warning);
            builder.AddComponentParameter(67, "Dense", true);
            builder.AddComponentParameter(68, "Class", "mb-2");
            builder.AddAttribute(69, "ChildContent", (RenderFragment)BuildMojibakeAlert);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTable<string[]>>(84);
        builder.AddComponentParameter(85, "Items", previewRows);
        builder.AddComponentParameter(86, "Dense", true);
        builder.AddComponentParameter(87, "Hover", false);
        builder.AddComponentParameter(88, "Bordered", true);
        builder.AddComponentParameter(89, "Striped", true);
        builder.AddComponentParameter(90, "FixedHeader", true);
        builder.AddComponentParameter(91, "Height", "42vh");
        builder.AddComponentParameter(92, "Elevation", 0);
        builder.AddComponentParameter(93, "Breakpoint", Breakpoint.None);
        builder.AddAttribute(94, "HeaderContent", (RenderFragment)BuildTableHeader);
        // Cells are rendered for each string in the row, so a row shorter than the header simply
        // has fewer cells.
        builder.AddAttribute(103, "RowTemplate", (RenderFragment<string[]>)(row => cells =>
        {
            for (var column = 0; column < row.Length; column++)
            {
                // The copy is needed because a for loop has a single variable shared by all
                // iterations; without it, every cell lambda would read row[row.Length] and throw
                // at render time.
                var index = column;
                cells.OpenComponent<MudTd>(104);
                // Ignored columns are greyed per cell, looked up by column index, so a target
                // change restyles the whole column on the next render.
                cells.AddComponentParameter(105, "Class", IsIgnored(index) ? "mud-text-secondary" : null);
                cells.AddComponentParameter(106, "Style", "white-space: nowrap; max-width: 18rem; overflow: hidden; text-overflow: ellipsis;");
                cells.AddAttribute(107, "ChildContent", (RenderFragment)(cell => cell.AddContent(108, row[index])));
                cells.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(109);
        builder.AddComponentParameter(110, "Typo", Typo.body2);
        builder.AddComponentParameter(111, "Class", "mt-2");
        builder.AddAttribute(112, "ChildContent", (RenderFragment)(text => text.AddContent(113, SummaryText)));
        builder.CloseComponent();

        // Insert stays disabled in this state; the message explains why.
        if (!HasNameColumn)
        {
            builder.OpenComponent<MudText>(114);
            builder.AddComponentParameter(115, "Typo", Typo.body2);
            builder.AddComponentParameter(116, "Color", Color.Error);
            builder.AddAttribute(117, "ChildContent", (RenderFragment)(text =>
                text.AddContent(118, (string)localizer["NoNameColumn"])));
            builder.CloseComponent();
        }

        // The advanced panel holds the parse overrides, the GWP horizon, a second manual paste box
        // and the forget-mapping button.
        builder.OpenComponent<MudExpansionPanels>(119);
        builder.AddComponentParameter(120, "Dense", true);
        builder.AddComponentParameter(121, "Elevation", 0);
        builder.AddComponentParameter(122, "Class", "mt-2");
        builder.AddAttribute(123, "ChildContent", (RenderFragment)(panels =>
        {
            panels.OpenComponent<MudExpansionPanel>(124);
            panels.AddComponentParameter(125, "Text", (string)localizer["AdvancedSettings"]);
            panels.AddComponentParameter(126, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
            panels.AddAttribute(127, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<MudGrid>(128);
                panel.AddComponentParameter(129, "Spacing", 2);
                panel.AddAttribute(130, "ChildContent", (RenderFragment)BuildAdvancedSettings);
                panel.CloseComponent();
            }));
            panels.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(6);
        builder.AddComponentParameter(7, "Text", (string)localizer["RepasteFromClipboard"]);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(9);
            tooltip.AddComponentParameter(10, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M5,5h2v3h10V5h2v6h2V5c0-1.1-0.9-2-2-2h-4.18C14.4,1.84,13.3,1,12,1S9.6,1.84,9.18,3H5C3.9,3,3,3.9,3,5v14 c0,1.1,0.9,2,2,2h5v-2H5V5z M12,3c0.55,0,1,0.45,1,1s-0.45,1-1,1s-1-0.45-1-1S11.45,3,12,3z\"/><polygon points=\"18.01,13 16.59,14.41 18.17,15.99 12,15.99 12,17.99 18.17,17.99 16.59,19.58 18.01,20.99 22,16.99\"/></g></g>");
            tooltip.AddComponentParameter(11, "Color", Color.Secondary);
            // Disabled while busy so a second clipboard read can't start on top of a running
            // analysis.
            tooltip.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RepasteAsync));
            tooltip.AddComponentParameter(13, "Disabled", busy);
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(15);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(17);
        builder.AddComponentParameter(18, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
        builder.AddComponentParameter(19, "Color", Color.Secondary);
        // Opens a fixed help topic through the injected HelpState.
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => norriLor.OpenTopic("alternative-group-rows#importer-fra-udklipsholder")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Text summary of what was detected, plus a chip when a remembered mapping was applied.
    /// Closing the chip forgets that mapping, exactly like the button in the advanced panel.
    /// </summary>
    private void BuildDetectionAlert(RenderTreeBuilder builder)
    {
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "d-flex align-center flex-wrap gap-2");
        builder.OpenElement(51, "span");
        builder.AddContent(52, DetectionText);
        builder.CloseElement();

        // Only reached from the non-empty branch of BuildDialogContent, so analysis is known to be
        // set here.
        if (analysis!.RememberedMappingApplied)
        {
            builder.OpenComponent<MudTooltip>(53);
            builder.AddComponentParameter(54, "Text", (string)localizer["RememberedMapping"]);
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudChip<string>>(56);
                tooltip.AddComponentParameter(57, "Size", (Size?)Size.Small);
                tooltip.AddComponentParameter(58, "Color", (Color?)Color.Primary);
                tooltip.AddComponentParameter(59, "Variant", (Variant?)Variant.Text);
                tooltip.AddComponentParameter(60, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.870 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.25 2.52.77-1.28-3.52-2.09V8z\"/>".Replace("3.870", "3.87"));
                // The chip's close event carries the chip itself; ForgetAsync takes no arguments,
                // so it is ignored.
                tooltip.AddComponentParameter(61, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, ForgetAsync));
                tooltip.AddComponentParameter(62, "CloseIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12 19 6.41z\"/>");
                tooltip.AddAttribute(63, "ChildContent", (RenderFragment)(chip =>
                    chip.AddContent(64, (string)localizer["ReasonRemembered"])));
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the sample string reported by the analyser next to the repair notice, so the user can
    /// judge whether the repair was right.
    /// </summary>
    private void BuildMojibakeAlert(RenderTreeBuilder builder)
    {
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "d-flex align-center flex-wrap gap-2");
        builder.OpenElement(72, "span");
        builder.AddContent(73, (string)localizer["EncodingRepaired"]);
        builder.AddContent(74, " (");
        builder.AddContent(75, analysis!.MojibakeExample);
        builder.AddContent(76, ")");
        builder.CloseElement();

        builder.OpenComponent<MudButton>(78);
        builder.AddComponentParameter(79, "Size", Size.Small);
        builder.AddComponentParameter(80, "Variant", Variant.Text);
        // Undo is a shortcut for switching the repair toggle off; both go through
        // OnRepairChangedAsync and a full re-analysis.
        builder.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoRepairAsync));
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(button =>
            button.AddContent(83, (string)localizer["UndoEncodingRepair"])));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// One header cell per analysed column. Each header gets the current guess, its explanation
    /// text from Why, and a callback that reports the column's Index, not its position in the loop.
    /// </summary>
    private void BuildTableHeader(RenderTreeBuilder builder)
    {
        foreach (var column in analysis!.Columns)
        {
            var col = column;
            builder.OpenComponent<MudTh>(95);
            builder.AddComponentParameter(96, "Style", "vertical-align: top;");
            builder.AddAttribute(97, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<ImportColumnHeader>(98);
                header.AddComponentParameter(99, "Guess", col);
                header.AddComponentParameter(100, "Value", col.Target);
                header.AddComponentParameter(101, "Why", Why(col));
                header.AddComponentParameter(102, "ValueChanged",
                    EventCallback.Factory.Create<ImportTarget>(this, (ImportTarget t) => OnTargetChanged(col.Index, t)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Select values show what the current analysis detected, not the stored overrides; picking a
    /// value sets the matching override and re-analyses.
    /// </summary>
    private void BuildAdvancedSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(131);
        builder.AddComponentParameter(132, "xs", 12);
        builder.AddComponentParameter(133, "sm", 6);
        builder.AddComponentParameter(134, "md", 3);
        builder.AddAttribute(135, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<DelimiterKind>>(136);
            item.AddComponentParameter(137, "Dense", true);
            item.AddComponentParameter(138, "Margin", Margin.Dense);
            item.AddComponentParameter(139, "Variant", Variant.Outlined);
            item.AddComponentParameter(140, "Label", (string)localizer["Delimiter"]);
            item.AddComponentParameter(141, "Value", analysis!.Delimiter);
            item.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<DelimiterKind>(this, OnDelimiterChangedAsync));
            item.AddAttribute(143, "ChildContent", (RenderFragment)(select =>
            {
                // Every delimiter kind is listed, and each is labelled by localising its enum
                // name.
                foreach (var kind in Enum.GetValues<DelimiterKind>())
                {
                    var delimiter = kind;
                    select.OpenComponent<MudSelectItem<DelimiterKind>>(144);
                    select.AddComponentParameter(145, "Value", delimiter);
                    select.AddAttribute(146, "ChildContent", (RenderFragment)(option =>
                        option.AddContent(147, (string)localizer[delimiter.ToString()])));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(149);
        builder.AddComponentParameter(150, "xs", 12);
        builder.AddComponentParameter(151, "sm", 6);
        builder.AddComponentParameter(152, "md", 3);
        builder.AddAttribute(153, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<DecimalStyle>>(154);
            item.AddComponentParameter(155, "Dense", true);
            item.AddComponentParameter(156, "Margin", Margin.Dense);
            item.AddComponentParameter(157, "Variant", Variant.Outlined);
            item.AddComponentParameter(158, "Label", (string)localizer["DecimalFormat"]);
            // Each decimal option is labelled with a sample number in that style, the same samples
            // DecimalSample uses in the detection text.
            item.AddComponentParameter(159, "Value", analysis!.Decimal);
            item.AddComponentParameter(160, "ValueChanged", EventCallback.Factory.Create<DecimalStyle>(this, OnDecimalChangedAsync));
            item.AddAttribute(161, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<MudSelectItem<DecimalStyle>>(162);
                select.AddComponentParameter(163, "Value", DecimalStyle.CommaDecimal);
                select.AddAttribute(164, "ChildContent", (RenderFragment)(option => option.AddContent(165, "1.234,56")));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<DecimalStyle>>(167);
                select.AddComponentParameter(168, "Value", DecimalStyle.DotDecimal);
                select.AddAttribute(169, "ChildContent", (RenderFragment)(option => option.AddContent(170, "1,234.56")));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<DecimalStyle>>(172);
                select.AddComponentParameter(173, "Value", DecimalStyle.Plain);
                select.AddAttribute(174, "ChildContent", (RenderFragment)(option => option.AddContent(175, "1234.56")));
                select.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(177);
        builder.AddComponentParameter(178, "xs", 12);
        builder.AddComponentParameter(179, "sm", 6);
        builder.AddComponentParameter(180, "md", 3);
        builder.AddAttribute(181, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<int>>(182);
            item.AddComponentParameter(183, "Dense", true);
            item.AddComponentParameter(184, "Margin", Margin.Dense);
            item.AddComponentParameter(185, "Variant", Variant.Outlined);
            item.AddComponentParameter(186, "Label", (string)localizer["GwpHorizon"]);
            item.AddComponentParameter(187, "Value", gwpHorizon);
            // Changing the horizon only rebuilds the result from the existing analysis.
            item.AddComponentParameter(188, "ValueChanged", EventCallback.Factory.Create<int>(this, OnGwpHorizonChanged));
            item.AddAttribute(189, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<MudSelectItem<int>>(190);
                select.AddComponentParameter(191, "Value", 1);
                select.AddAttribute(192, "ChildContent", (RenderFragment)(option =>
                    option.AddContent(193, (string)localizer["PerYear"])));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<int>>(195);
                select.AddComponentParameter(196, "Value", 50);
                select.AddAttribute(197, "ChildContent", (RenderFragment)(option =>
                    option.AddContent(198, (string)localizer["For50Years"])));
                select.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(200);
        builder.AddComponentParameter(201, "xs", 12);
        builder.AddComponentParameter(202, "sm", 6);
        builder.AddComponentParameter(203, "md", 3);
        builder.AddComponentParameter(204, "Class", "d-flex flex-column");
        builder.AddAttribute(205, "ChildContent", (RenderFragment)(item =>
        {
            // The header and repair switches each trigger a full re-analysis, since both change
            // how the raw text is split into rows.
            item.OpenComponent<MudSwitch<bool>>(206);
            item.AddComponentParameter(207, "Color", Color.Primary);
            item.AddComponentParameter(208, "Label", (string)localizer["FirstRowIsHeader"]);
            item.AddComponentParameter(209, "Value", analysis!.HasHeader);
            item.AddComponentParameter(210, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnHeaderChangedAsync));
            item.CloseComponent();

            item.OpenComponent<MudSwitch<bool>>(212);
            item.AddComponentParameter(213, "Color", Color.Primary);
            item.AddComponentParameter(214, "Label", (string)localizer["RepairEncoding"]);
            item.AddComponentParameter(215, "Value", repairMojibake);
            item.AddComponentParameter(216, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnRepairChangedAsync));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(218);
        builder.AddComponentParameter(219, "xs", 12);
        builder.AddAttribute(220, "ChildContent", (RenderFragment)(item =>
        {
            // Same handler as the empty-state paste box; committing text here replaces the current
            // clipboard text as the source.
            item.OpenComponent<MudTextField<string>>(221);
            item.AddComponentParameter(222, "Lines", 4);
            item.AddComponentParameter(223, "Variant", Variant.Outlined);
            item.AddComponentParameter(224, "Immediate", false);
            item.AddComponentParameter(225, "Label", (string)localizer["PasteTextManually"]);
            item.AddComponentParameter(226, "Value", manualText);
            item.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<string>(this, OnManualTextAsync));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(229);
        builder.AddComponentParameter(230, "xs", 12);
        builder.AddAttribute(231, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(232);
            item.AddComponentParameter(233, "Variant", Variant.Text);
            item.AddComponentParameter(234, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 16h4v2h-4zm0-8h7v2h-7zm0 4h6v2h-6zM3 18c0 1.1.9 2 2 2h6c1.1 0 2-.9 2-2V8H3v10zm2-8h6v8H5v-8zm5-6H6L5 5H2v2h12V5h-3z\"/>");
            // Enabled only when the current text matched a stored mapping that hasn't been
            // forgotten this session.
            item.AddComponentParameter(235, "Disabled", rememberedEntry is null);
            item.AddComponentParameter(236, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ForgetAsync));
            item.AddAttribute(237, "ChildContent", (RenderFragment)(button =>
                button.AddContent(238, (string)localizer["ForgetRememberedMapping"])));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Cancel closes the dialog without a result and writes nothing to the store.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(240);
        builder.AddComponentParameter(241, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(242, "ChildContent", (RenderFragment)(button =>
            button.AddContent(243, (string)localizer["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(245);
        builder.AddComponentParameter(246, "Color", Color.Primary);
        builder.AddComponentParameter(247, "Variant", Variant.Filled);
        builder.AddComponentParameter(248, "Disabled", !CanInsert);
        builder.AddComponentParameter(249, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddAttribute(250, "ChildContent", (RenderFragment)(button =>
        {
            button.AddContent(251, (string)localizer["InsertRows"]);
            // Appends the row count, so 12 built rows give a label like "Insert (12)"; with no
            // rows nothing is appended.
            button.AddContent(252, result?.Rows is { Count: > 0 } ? $" ({result.Rows.Count})" : "");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads the mapping memory once per dialog; a missing entry or a failing read both fall back
    /// to an empty store, so memory can never prevent the dialog from opening.
    /// </summary>
    protected override void OnInitialized()
    {
        try { store = persistance.ReadObject<ImportMemoryStore>("LCCbygClipboardImportMemory") ?? new ImportMemoryStore(); }
        catch { store = new ImportMemoryStore(); }
    }

    /// <summary>
    /// Runs only once, after the first render, because the clipboard read needs the dialog to be on
    /// screen and the busy state to be visible.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        // Re-evaluate the clipboard as soon as the dialog opens — even when it
        // holds the same text as before. Browser clipboard text can be in a
        // form the parser rejects; the user's first response is to copy again,
        // so the copy must always count as a fresh attempt rather than
        // re-showing the text that failed.
        await RepasteAsync();
    }

    private async Task RepasteAsync()
    {
        // Rendering busy before the read starts shows the progress bar during the clipboard wait,
        // not just during parsing.
        busy = true;
        StateHasChanged();
        try
        {
            // Read the clipboard directly (no extra JS->C# round trip); *also
            // bounded by a timeout*, because a read that lost its
            // user-activation grant pends forever — which left "Analyserer
            // udklipsholder" spinning indefinitely.
            var readTask = clipboardService.ReadTextFromClipboard();
            // Whichever finishes first wins. On timeout, a thrown error or a null read, rawText
            // becomes empty, which leads to the manual paste box.
            var completed = await Task.WhenAny(readTask, Task.Delay(ClipboardTimeout));
            rawText = completed == readTask ? (await readTask ?? "") : "";
        }
        catch
        {
            rawText = "";
        }
        // A new paste may have different columns, so per-column choices from the previous text are
        // dropped before re-analysis.
        manualTargets.Clear();
        await AnalyzeAsync();
    }

    /// <summary>
    /// Called when either paste box commits. Blank or whitespace-only text is stored but leaves the
    /// current analysis untouched.
    /// </summary>
    private async Task OnManualTextAsync(string? text)
    {
        manualText = text ?? "";
        if (string.IsNullOrWhiteSpace(manualText))
        {
            return;
        }
        // Manual text becomes the raw text for later re-analyses too, until the next clipboard
        // re-paste replaces it.
        rawText = manualText;
        manualTargets.Clear();
        busy = true;
        StateHasChanged();
        await AnalyzeAsync();
    }

    /// <summary>
    /// Central pipeline shared by every handler. It parses rawText, overlays memory and then manual
    /// choices, resolves duplicate targets, and refreshes the preview and result. Callers set busy
    /// first; this method always clears it and re-renders.
    /// </summary>
    private async Task AnalyzeAsync()
    {
        try
        {
            // The first pass uses only the user's overrides and auto-detection, so the signature
            // used for memory lookup comes from an unbiased parse.
            var candidate = await analyzer.AnalyzeAsync(rawText, CurrentOptions, "da");

            rememberedEntry = ImportMemory.Find(store, candidate.Signature);
            // A forgotten signature can still be found in the store, so this check keeps a mapping
            // forgotten in this session from coming back.
            if (rememberedEntry is not null && forgottenThisSession.Contains(candidate.Signature))
            {
                rememberedEntry = null;
            }

            if (rememberedEntry is not null && !candidate.IsEmpty)
            {
                // A re-parse is needed only when memory disagrees with detection on a setting the
                // user hasn't overridden. For example, detected comma with remembered semicolon
                // and no override gives a second parse with semicolon.
                if ((delimiterOverride is null && rememberedEntry.DelimiterKind != candidate.Delimiter)
                    || (decimalOverride is null && rememberedEntry.DecimalStyle != candidate.Decimal)
                    || (headerOverride is null && rememberedEntry.HasHeader != candidate.HasHeader))
                {
                    var reparsed = await analyzer.AnalyzeAsync(rawText, new ImportOptions(
                        delimiterOverride ?? rememberedEntry.DelimiterKind,
                        decimalOverride ?? rememberedEntry.DecimalStyle,
                        headerOverride ?? rememberedEntry.HasHeader,
                        repairMojibake,
                        gwpHorizon), "da");
                    // The remembered settings are kept only if they give the same column count.
                    // For example, if detection found 5 columns and the remembered delimiter gives
                    // 1, the first parse is kept.
                    if (reparsed.ColumnCount == candidate.ColumnCount)
                    {
                        candidate = reparsed;
                    }
                }

                // A remembered 50 replaces the default 1, while a current 50 is never lowered to a
                // remembered 1; any other stored value is ignored.
                if (gwpHorizon == 1
                    && rememberedEntry.GwpHorizonYears is 1 or 50)
                {
                    gwpHorizon = rememberedEntry.GwpHorizonYears;
                }

                // The remembered mapping is applied even when the re-parse was rejected.
                ImportMemory.Apply(candidate, rememberedEntry);
            }

            // Manual choices are applied after memory, so a column the user set by hand keeps its
            // target. The columns are matched by Index, and indexes missing from the new parse are
            // skipped.
            foreach (var (index, target) in manualTargets)
            {
                var guess = candidate.Columns.FirstOrDefault(c => c.Index == index);
                if (guess is not null)
                {
                    // A full confidence score and no reasons mark the choice as manual; Why then
                    // shows just the target's label.
                    guess.Target = target;
                    guess.Confidence = 1;
                    guess.Reasons = System.Array.Empty<MappingReason>();
                }
            }
            // Runs after memory and manual choices have both been applied, so duplicate targets
            // they introduce are handled too.
            ImportMappingPipeline.ResolveUniqueness(candidate.Columns.ToList());

            analysis = candidate;
            // The preview is a separate copy, capped at PreviewLimit; Rebuild still uses every
            // data row of the analysis.
            previewRows = candidate.DataRows.Take(PreviewLimit).ToList();
            Rebuild();
        }
        catch (Exception ex)
        {
            // Any failure clears both analysis and result, which disables Insert and shows the
            // empty-state paste box along with the error message.
            analysis = null;
            result = null;
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs even after a failure, so the progress bar can't stay on.
            busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Turns the current analysis, its mapping and the current options into the insertable rows; a
    /// null analysis gives a null result.
    /// </summary>
    private void Rebuild()
    {
        result = analysis is null
            ? null
            : LcBasicFieldsBuilder.Build(analysis, analysis.Mapping, CurrentOptions);
    }

    /// <summary>
    /// Sets one column's target by hand and moves any other column holding that same target to
    /// Ignored, keeping each target on at most one column. Only the result is rebuilt, without
    /// re-parsing.
    /// </summary>
    private void OnTargetChanged(int index, ImportTarget target)
    {
        if (analysis is null)
        {
            return;
        }
        // The index always comes from a rendered header, so a matching column is expected to
        // exist.
        var column = analysis.Columns.First(c => c.Index == index);

        // Ignored may appear on any number of columns, so choosing it never displaces another
        // column.
        if (target != ImportTarget.Ignored)
        {
            foreach (var other in analysis.Columns.Where(c => c.Index != index && c.Target == target).ToList())
            {
                other.Target = ImportTarget.Ignored;
                // The reason records the column that took the target, so if column index 2 takes
                // Name, the displaced column explains it with column 3, one-based.
                other.Reasons = new[] { new MappingReason(ReasonKind.DuplicateMoved, target.ToString(), null, index) };
                manualTargets.Remove(other.Index);
                // One message per displaced column, naming the target that moved.
                Snackbar.Add($"{localizer[target.ToString()]} {localizer["WasMoved"]}", Severity.Info);
            }
        }

        column.Target = target;
        column.Confidence = 1;
        column.Reasons = System.Array.Empty<MappingReason>();
        // Recorded so the choice survives re-analyses triggered by decimal, header or repair
        // changes.
        manualTargets[index] = target;
        Rebuild();
    }

    /// <summary>
    /// False when there is no analysis or no column with that index, because the comparison with
    /// null fails.
    /// </summary>
    private bool IsIgnored(int index) =>
        analysis?.Columns.FirstOrDefault(c => c.Index == index)?.Target == ImportTarget.Ignored;

    /// <summary>
    /// A new delimiter changes how the text splits into columns, so manual targets are dropped
    /// here, unlike in the decimal, header and repair handlers.
    /// </summary>
    private async Task OnDelimiterChangedAsync(DelimiterKind kind)
    {
        delimiterOverride = kind;
        manualTargets.Clear();
        busy = true;
        await AnalyzeAsync();
    }

    private async Task OnDecimalChangedAsync(DecimalStyle style)
    {
        decimalOverride = style;
        busy = true;
        await AnalyzeAsync();
    }

    private async Task OnHeaderChangedAsync(bool hasHeader)
    {
        headerOverride = hasHeader;
        busy = true;
        await AnalyzeAsync();
    }

    private async Task OnRepairChangedAsync(bool repair)
    {
        repairMojibake = repair;
        busy = true;
        await AnalyzeAsync();
    }

    /// <summary>
    /// Turns repair off the same way the switch does, including re-analysis.
    /// </summary>
    private Task UndoRepairAsync() => OnRepairChangedAsync(false);

    /// <summary>Valgt GWP-horisont (år). Genberegner straks uden ny analyse.</summary>
    private void OnGwpHorizonChanged(int years)
    {
        gwpHorizon = years;
        Rebuild();
    }

    /// <summary>
    /// Removes the stored mapping for the current text and re-analyses, so detection alone decides
    /// again. Manual targets are also cleared, since they were made on top of the forgotten
    /// mapping.
    /// </summary>
    private async Task ForgetAsync()
    {
        if (analysis is null)
        {
            return;
        }
        // Recorded before the store is changed, so AnalyzeAsync ignores this signature even if a
        // matching entry is still found.
        forgottenThisSession.Add(analysis.Signature);
        ImportMemory.Forget(store, analysis.Signature);
        SaveStore();
        manualTargets.Clear();
        busy = true;
        await AnalyzeAsync();
    }

    /// <summary>
    /// Write failures are swallowed, so forgetting and submitting still proceed; the memory is
    /// simply not persisted that time.
    /// </summary>
    private void SaveStore()
    {
        try { persistance.WriteObject("LCCbygClipboardImportMemory", store); }
        catch { }
    }

    /// <summary>
    /// Stores the final settings and mapping under the analysis signature, then closes with the
    /// result. The guard repeats part of CanInsert because the handler can be invoked independently
    /// of the button state.
    /// </summary>
    private void Submit()
    {
        if (analysis is null || result is null || result.Rows.Count == 0)
        {
            return;
        }
        // The entry includes the current options, so delimiter, decimal style, header flag and GWP
        // horizon are remembered along with the column targets.
        ImportMemory.Remember(store, ImportMemoryEntry.From(analysis, analysis.Mapping, CurrentOptions));
        SaveStore();
        MudDialog!.Close(DialogResult.Ok(result));
    }

    /// <summary>
    /// Closes without a result.
    /// </summary>
    private void Cancel() => MudDialog!.Cancel();

    // MARK: text

    private string DetectionText
    {
        // Joins the counts and detected settings with a middle dot. For example, 120 rows and 5
        // columns, with a tab delimiter, comma decimals and a header row, read roughly as "120
        // rows · 5 columns · Delimiter: Tab · Decimal format: 1.234,56 · First row is header".
        get
        {
            if (analysis is null)
            {
                return "";
            }
            var parts = new List<string>
            {
                $"{analysis.DataRowCount} {localizer["Rows"]}",
                $"{analysis.ColumnCount} {localizer["Columns"]}",
                $"{localizer["Delimiter"]}: {localizer[analysis.Delimiter.ToString()]}",
                $"{localizer["DecimalFormat"]}: {DecimalSample(analysis.Decimal)}"
            };
            // The header part is added only when a header row was detected or forced on.
            if (analysis.HasHeader)
            {
                parts.Add(localizer["FirstRowIsHeader"]);
            }
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Any style other than comma or dot decimals is shown with the plain sample.
    /// </summary>
    private static string DecimalSample(DecimalStyle style) => style switch
    {
        DecimalStyle.CommaDecimal => "1.234,56",
        DecimalStyle.DotDecimal => "1,234.56",
        _ => "1234.56",
    };

    private string SummaryText
    {
        get
        {
            if (analysis is null || result is null)
            {
                return "";
            }
            // Counts mapped and ignored columns from the analysis; the row count comes from the
            // built result. For example, 6 columns with 4 mapped gives "4 … mapped · 2 … ignored".
            var mapped = analysis.Columns.Count(c => c.Target != ImportTarget.Ignored);
            var ignored = analysis.Columns.Length - mapped;
            var text = $"{result.Rows.Count} {localizer["Rows"]} · {mapped} {localizer["ColumnsMapped"]} · {ignored} {localizer["ColumnsIgnored"]}";
            // Skipped rows are mentioned only when the builder skipped at least one.
            if (result.SkippedCount > 0)
            {
                text += $" · {result.SkippedCount} {localizer["WasSkipped"]}";
            }
            return text;
        }
    }

    /// <summary>
    /// The text behind each header's explanation. With no reasons, an ignored column gets the
    /// no-signal text and a mapped column (for example, a manual choice) gets its target's label;
    /// otherwise all reasons are joined with a middle dot.
    /// </summary>
    private string Why(ColumnGuess column)
    {
        if (column.Reasons.Count == 0)
        {
            return column.Target == ImportTarget.Ignored ? (string)localizer["ReasonNoSignal"] : (string)localizer[column.Target.ToString()];
        }
        return string.Join(" · ", column.Reasons.Select(ReasonText));
    }

    /// <summary>
    /// Maps each reason kind to a localised string, passing its argument, percentage or column
    /// where the kind uses one. Missing percentages show as 0, and DuplicateMoved turns the
    /// zero-based column into a one-based number.
    /// </summary>
    private string ReasonText(MappingReason r) => r.Kind switch
    {
        ReasonKind.HeaderExact => localizer["ReasonHeaderExact", r.Arg ?? ""],
        ReasonKind.HeaderSimilar => localizer["ReasonHeaderSimilar", r.Arg ?? "", r.Percent ?? 0],
        ReasonKind.ContentUnits => localizer["ReasonContentUnits"],
        ReasonKind.ContentSfB => localizer["ReasonContentSfB"],
        ReasonKind.ContentLifetime => localizer["ReasonContentLifetime"],
        ReasonKind.ContentNumeric => localizer["ReasonContentNumeric"],
        ReasonKind.ContentText => localizer["ReasonContentText"],
        ReasonKind.ContentRepeatedText => localizer["ReasonContentRepeatedText"],
        ReasonKind.Position => localizer["ReasonPosition"],
        ReasonKind.Semantic => localizer["ReasonSemantic", TargetLabel(r.Arg), r.Percent ?? 0],
        ReasonKind.Remembered => localizer["ReasonRemembered"],
        ReasonKind.DuplicateMoved => localizer["ReasonDuplicateMoved", TargetLabel(r.Arg), (r.Column ?? 0) + 1],
        _ => localizer["ReasonNoSignal"]
    };

    /// <summary>
    /// Localises an argument only when it parses as an ImportTarget name; any other text is shown
    /// unchanged, and null becomes empty.
    /// </summary>
    private string TargetLabel(string? targetName) =>
        !string.IsNullOrEmpty(targetName) && Enum.TryParse(targetName, out ImportTarget t)
            ? (string)localizer[t.ToString()]
            : targetName ?? "";
}
