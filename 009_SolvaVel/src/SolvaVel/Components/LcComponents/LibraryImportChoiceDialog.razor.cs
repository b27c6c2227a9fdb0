/*
 * Lets the user choose how a library import proceeds. Picking a mode closes the cascaded dialog
 * with an Ok result carrying that LibraryImportMode. Cancelling closes it with a cancelled result
 * and no mode.
 */
using LcServices.UserLibraries;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents
{
	public partial class LibraryImportChoiceDialog : ComponentBase
	{
		[CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
		[Parameter] public string LibraryName { get; set; }

		private void Choose( LibraryImportMode mode )
		{
			MudDialog.Close( DialogResult.Ok( mode ) );
		}

		private void Cancel()
		{
			MudDialog.Cancel();
		}

		[Inject] private IStringLocalizer<AppResources> localizer { get; set; }

		/// <summary>
		/// Each entry pairs a mode with the resource names of its label and hint. Using nameof
		/// keeps these strings matched to the AppResources properties at compile time.
		/// </summary>
		private static readonly ( LibraryImportMode Mode, string Key, string HintKey )[] Options =
		[
			(LibraryImportMode.Update, nameof(AppResources.LibraryImportUpdate), nameof(AppResources.LibraryImportUpdateHint)),
			(LibraryImportMode.Replace, nameof(AppResources.LibraryImportReplace), nameof(AppResources.LibraryImportReplaceHint)),
			(LibraryImportMode.Add, nameof(AppResources.LibraryImportAddAsNew), nameof(AppResources.LibraryImportAddAsNewHint))
		];
	}
}
