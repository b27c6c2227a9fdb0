/*
 * Shows the postings of an LcSelection as a MudBlazor table, built by hand in BuildRenderTree
 * instead of Razor markup. OnInitialized, and every new ConversionFactor value, re-read
 * Selection.Postings into Postings and replace each row's Type with its localized text. The
 * table's header has a copy button plus one column per key, and RenderRow fills the cells in the
 * same order. The copy button writes the postings to the clipboard as tab-separated text and shows
 * a success snackbar.
 */
using System.Linq;
using LcModel;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class ResultTableRowPostings : ComponentBase
{
    /// <summary>
    /// SVG markup passed as the Icon parameter of the header's copy button.
    /// </summary>
    private const string CopyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    /// <summary>
    /// Resource keys for the header columns after the first (SfB) column. Their order must match
    /// the AddCell calls after SfB in RenderRow, or headers and cells fall out of line.
    /// </summary>
    private static readonly string[] FollowingHeaderKeys =
    {
        "BIMTypeCode", "FK", "BOSSINF", "Name", "Variant", "Type", "Description", "Amount", "Units",
        "UnitPrice", "Sum", "Percent", "OccurenceCost", "Lifetime", "Interval", "Frequency",
        "NetpresentValue", "AnnuityValue"
    };

    [Parameter] public LcSelection Selection { get; set; } = null!;

    [Parameter]
    public decimal ConversionFactor
    {
        get => _conversionFactor;
        // Every assigned value rebuilds and re-localizes Postings from Selection.
        set
        {
            _conversionFactor = value;
            UpdatePostings();
        }
    }

    [Inject] private IClipboardService clipboardService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = null!;

    private IEnumerable<LcRowPostings> Postings = null!;

    private decimal _conversionFactor = 100;

    private void UpdatePostings()
    {
        // Cast is lazy, so each enumeration walks Selection.Postings again. An element that is not
        // an LcRowPostings throws InvalidCastException when it is reached.
        Postings = ((IEnumerable<object>)Selection.Postings).Cast<LcRowPostings>();
        LocalizePostings();
    }

    protected override void OnInitialized()
    {
        UpdatePostings();
    }

    private void LocalizePostings()
    //Localizes the postings to the global culture
    {
        foreach (var row in Postings)
        {
            // Writes into the row objects held by Selection, so the change stays for every later
            // use of those rows. A null Type becomes an empty string.
            row.Type = row.Type != null ? localizer[row.Type] : "";
        }
    }

    private void CopyToClipBoard()
    {
        // A tab separator lets the copied text paste into separate spreadsheet columns.
        var tableData = LcPostingsUtils.ConvertToCsv(Postings, "\t");
        clipboardService.WriteTextToClipboard(tableData);
        Snackbar.Add(localizer["TableCopiedToClipboard"], Severity.Success);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<LcRowPostings>>(0);
        builder.AddComponentParameter(1, "HorizontalScrollbar", true);
        builder.AddComponentParameter(2, "Items", Postings);
        builder.AddComponentParameter(3, "Hover", true);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Breakpoint", Breakpoint.None);
        builder.AddComponentParameter(6, "Striped", true);
        builder.AddComponentParameter(7, "Bordered", true);
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)RenderHeader);
        // MudTable calls this once per item, and each row's cells are built by RenderRow.
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<LcRowPostings>)(row => rowBuilder => RenderRow(rowBuilder, row)));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudStack>(0);
            cell.AddComponentParameter(1, "Row", true);
            cell.AddComponentParameter(2, "Spacing", 0);
            cell.AddComponentParameter(3, "Align", "AlignItems.Center");
            cell.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudIconButton>(0);
                stack.AddComponentParameter(1, "Icon", CopyIcon);
                stack.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipBoard));
                stack.CloseComponent();
                stack.AddContent(3, (string)localizer["SfB"]);
            }));
            cell.CloseComponent();
        }));
        // The first header cell closes here. It holds the copy button followed by the localized
        // SfB label.
        builder.CloseComponent();

        foreach (var key in FollowingHeaderKeys)
        {
            // The same sequence numbers on every pass of the loop are fine, because each pass
            // emits the same kind of frame. The render tree diff can then match columns between
            // renders.
            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, (string)localizer[key])));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, LcRowPostings row)
    {
        AddCell(builder, "SfB", row.SfB);
        AddCell(builder, "BIMTypeCode", row.BIMTypeCode);
        AddCell(builder, "FK", row.Forvaltningsklassifikation);
        AddCell(builder, "BOSSINF", row.BOSSINF);
        AddCell(builder, "Name", row.Label);
        AddCell(builder, "Variant", row.Variant);
        // An empty or null Type gives an empty cell rather than a localizer lookup.
        AddCell(builder, "Type", !string.IsNullOrEmpty(row.Type) ? (string)localizer[row.Type] : "");
        AddCell(builder, "Description", row.Description);
        AddCell(builder, "Amount", row.Amount);
        AddCell(builder, "Units", row.Units);
        AddCell(builder, "UnitPrice", row.UnitPrice);
        AddCell(builder, "Sum", row.Sum);
        AddCell(builder, "Percent", row.Percent);
        // The three cost columns are shown as whole numbers with group separators.
        AddCell(builder, "OccurenceCost", FormatWhole(row.OccurenceCost));
        AddCell(builder, "Lifetime", row.Lifetime);
        AddCell(builder, "Interval", row.Interval);
        AddCell(builder, "Frequency", row.Frequency);
        AddCell(builder, "NetpresentValue", FormatWhole(row.NetPresentValue));
        AddCell(builder, "AnnuityValue", FormatWhole(row.AnnuityValue));
    }

    private void AddCell(RenderTreeBuilder builder, string labelKey, object? content)
    {
        builder.OpenComponent<MudTd>(0);
        // Each cell also carries its localized column name as DataLabel.
        builder.AddComponentParameter(1, "DataLabel", (string)localizer[labelKey]);
        // A null content adds no text, so the cell renders empty.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, content)));
        builder.CloseComponent();
    }

    private static string? FormatWhole(decimal? value)
    {
        // "N0" rounds to zero decimals and inserts the group separator of LccCulture.Culture. For
        // example, 1234.56 gives "1,235" under a culture that groups with commas. A null value
        // yields null, which then renders as an empty cell.
        return value.HasValue ? value.Value.ToString("N0", LccCulture.Culture) : null;
    }
}
