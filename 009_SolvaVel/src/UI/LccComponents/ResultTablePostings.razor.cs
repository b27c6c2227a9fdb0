/*
 * Code-behind for a postings table that rounds the selection's postings by a percentage conversion
 * factor and copies them as tab-separated text, confirming with a localized success snackbar.
 */
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public partial class ResultTablePostings
{
    [Inject] private IClipboardService clipboardService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = default!;

    [Parameter]
    public bool ShowNetpresentValue { get; set; } = true;

    [Parameter]
    public bool ShowAnnuityValue { get; set; } = true;

    private IEnumerable<LcModel.LccPostings> Postings;
    private decimal _conversionFactor = 100;
    string rightcell = "text-align:right;";
    [Parameter]
    public LcSelection Selection { get; set; }

    [Parameter]
    public decimal ConversionFactor { get => _conversionFactor;
        // Every assignment recomputes Postings, so Selection must already be set when this runs.
        set
        {
            _conversionFactor = value;
            UpdatePostings();
        }
    }
    private void UpdatePostings()
    {
        // The factor is a percentage: the default 100 becomes 1.0M, and 50 becomes 0.5M.
        Postings = Selection.GetRoundedPostings(ConversionFactor * 1e-2M).Cast<LccPostings>();
    }
    protected override void OnInitialized()
    {
        // Builds the list even if ConversionFactor is never bound, using the default 100.
        UpdatePostings();
    }
    private void CopyToClipBoard()
    {
        // A tab separator lets the pasted rows split into columns.
        var csv = LcPostingsUtils.ConvertToCsv(Postings, "\t");
        clipboardService.WriteTextToClipboard(csv);
        Snackbar.Add(localizer["TableCopiedToClipboard"],MudBlazor.Severity.Success);
    }
}
