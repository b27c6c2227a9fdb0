/*
 * Shows the postings of the selected item as a MudBlazor table that is built in code rather than
 * in markup. The ValueColumns table drives both the header and every row, so a value column is
 * added or removed in one place. UpdatePostings takes the postings from Selection on
 * initialisation and whenever ConversionFactor is set, and both rendering and the copy button read
 * that same sequence. The copy button in the name header turns the sequence into tab-separated
 * text, puts it on the clipboard and confirms with a snackbar.
 */
using AlvaNor.Services;

using SolvaVel.Resources.ResourceFiles;

using LcModel;

using Microsoft.AspNetCore.Components;

using Microsoft.AspNetCore.Components.Rendering;

using Microsoft.AspNetCore.Components.Web;

using Microsoft.Extensions.Localization;

using MudBlazor;

using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading.Tasks;

namespace LcComponents;
public class ResultTableLcaPostings : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup, which MudIconButton renders directly as its icon.
    /// </summary>
    private const string CopyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    /// <summary>
    /// Each key serves as the header prefix, the localizer key and the cell's data label. Each
    /// formatter prints the value with two decimals and group separators from LccCulture.Culture,
    /// so 1234.5 becomes 1,234.50 where that culture uses comma grouping and a period decimal.
    /// </summary>
    private static readonly (string Key, Func<LcaPostings, string> Format)[] ValueColumns =
    {
        ("A1_3", p => p.A1_3.ToString("N2", LccCulture.Culture)),
        ("B2", p => p.B2.ToString("N2", LccCulture.Culture)),
        ("B4", p => p.B4.ToString("N2", LccCulture.Culture)),
        ("B6", p => p.B6.ToString("N2", LccCulture.Culture)),
        ("B7", p => p.B7.ToString("N2", LccCulture.Culture)),
        ("C1", p => p.C1.ToString("N2", LccCulture.Culture)),
        ("C2", p => p.C2.ToString("N2", LccCulture.Culture)),
        ("C3", p => p.C3.ToString("N2", LccCulture.Culture)),
        ("C4", p => p.C4.ToString("N2", LccCulture.Culture)),
        ("D", p => p.D.ToString("N2", LccCulture.Culture)),
    };

    [Parameter]
    public LcSelection Selection { get; set; }


    /// <summary>
    /// Applied to every value cell so that numbers line up on the right, while the name cell keeps
    /// the default alignment.
    /// </summary>
    private string rightcell = "text-align:right;";

    private decimal _conversionFactor = 100;
    [Parameter]
    public decimal ConversionFactor
    {
        get => _conversionFactor;
        set
        {
            _conversionFactor = value;
            UpdatePostings();
        }
    }

    /// <summary>
    /// Filled by UpdatePostings and null until it first runs.
    /// </summary>
    IEnumerable<LcaPostingsWithName> LcaPostings;
    private void UpdatePostings()
    {
        // Cast is lazy, so a posting that is not an LcaPostingsWithName only throws when the table
        // or the copy action enumerates the sequence.
        LcaPostings = Selection.Postings.Cast<LcaPostingsWithName>();
    }

    protected override Task OnInitializedAsync()
    {
        UpdatePostings();
        return base.OnInitializedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<LcaPostingsWithName>>(0);
        builder.AddComponentParameter(1, "HorizontalScrollbar", true);
        builder.AddComponentParameter(2, "Items", LcaPostings);
        builder.AddComponentParameter(3, "Hover", true);
        builder.AddComponentParameter(4, "Dense", true);
        // Breakpoint.None keeps the row layout at every width, and HorizontalScrollbar lets the
        // eleven columns scroll instead of squeezing.
        builder.AddComponentParameter(5, "Breakpoint", Breakpoint.None);
        builder.AddComponentParameter(6, "Striped", true);
        builder.AddComponentParameter(7, "Bordered", true);
        builder.AddAttribute(8, "HeaderContent", new RenderFragment(BuildHeader));
        // MudTable invokes this fragment once per item and hands that item to BuildRow.
        builder.AddAttribute(9, "RowTemplate", new RenderFragment<LcaPostingsWithName>(row => rowBuilder => BuildRow(rowBuilder, row)));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(thBuilder =>
        {
            thBuilder.OpenComponent<MudStack>(0);
            thBuilder.AddComponentParameter(1, "Row", true);
            thBuilder.AddComponentParameter(2, "Spacing", 0);
            thBuilder.AddComponentParameter(3, "Align", "AlignItems.Center");
            thBuilder.AddAttribute(4, "ChildContent", new RenderFragment(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudIconButton>(0);
                stackBuilder.AddComponentParameter(1, "Icon", CopyIcon);
                stackBuilder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipBoard));
                stackBuilder.CloseComponent();
                stackBuilder.AddContent(3, localizer["Name"].Value);
            }));
            thBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // Sequence numbers belong to the source position, so every pass of the loop reuses 2 and
        // 3, and Blazor matches the repeated frames by their order.
        foreach (var column in ValueColumns)
        {
            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(thBuilder =>
            {
                // Header text reads like "B2 - " followed by the localized label for that key.
                thBuilder.AddContent(0, column.Key + " - ");
                thBuilder.AddContent(1, localizer[column.Key].Value);
            }));
            builder.CloseComponent();
        }
    }

    private void BuildRow(RenderTreeBuilder builder, LcaPostingsWithName row)
    {
        builder.OpenComponent<MudTd>(0);
        // Uses the same localized text as the header cell.
        builder.AddComponentParameter(1, "DataLabel", localizer["Name"].Value);
        builder.AddAttribute(2, "ChildContent", new RenderFragment(tdBuilder => tdBuilder.AddContent(0, row.Name)));
        builder.CloseComponent();

        foreach (var column in ValueColumns)
        {
            builder.OpenComponent<MudTd>(3);
            builder.AddComponentParameter(4, "Style", rightcell);
            builder.AddComponentParameter(5, "DataLabel", localizer[column.Key].Value);
            builder.AddAttribute(6, "ChildContent", new RenderFragment(tdBuilder => tdBuilder.AddContent(0, column.Format(row))));
            builder.CloseComponent();
        }
    }

    [Inject]
    IClipboardService clipboardService { get; set; }
    [Inject]
    ISnackbar Snackbar { get; set; }

    [Inject]
    IStringLocalizer<AppResources> localizer { get; set; }

    private void CopyToClipBoard()
    {
        // A tab separator puts each column into its own field when the text is pasted into a
        // spreadsheet.
        var content = LcModel.LcPostingsUtils.ConvertToCsv(LcaPostings, "\t");
        clipboardService.WriteTextToClipboard(content);
        Snackbar.Add(localizer["TableCopiedToClipboard"], Severity.Success);
    }
}
