/*
 * Shows a selection's rounded area postings and copies them to the clipboard as tab-separated
 * text. The postings are computed on initialization and again whenever ConversionFactor is set
 * while Selection is present.
 */
using LcModel;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

public partial class ResultTableAreaPostings : ComponentBase
{
   [Inject] IClipboardService clipboardService { get; set; } = null!;
   [Inject] ISnackbar Snackbar { get; set; } = null!;
   [Inject] IStringLocalizer<AppResources> localizer { get; set; } = null!;
   [Parameter] public LcSelection Selection { get; set; } = null!;

   private string rightcell = "text-align:right;";
   /// <summary>
   /// The default of 100 becomes a multiplier of 1.0 after scaling.
   /// </summary>
   private decimal _conversionFactor = 100;
   [Parameter]
   public decimal ConversionFactor
   {
      get => _conversionFactor;
      set
      {
         _conversionFactor = value;
         // OnInitialized covers the first computation if Selection is still null here.
         if (Selection != null) UpdatePostings();
      }
   }

   IEnumerable<LcModel.LcAreaPostings>? Postings;

   private void UpdatePostings()
   {
      // The factor is a percentage, so 150 is passed as 1.5.
      Postings = Selection.GetRoundedPostings(ConversionFactor * 0.01M).Cast<LcAreaPostings>();
   }

   protected override void OnInitialized()
   {
      UpdatePostings();
   }


   private void CopyToClipBoard()
   {
      // Relies on OnInitialized having filled Postings.
      var table = LcPostingsUtils.ConvertToCsv(Postings!, "\t");
      clipboardService.WriteTextToClipboard(table);
      Snackbar.Add(localizer["TableCopiedToClipboard"], Severity.Success);
   }
}
