using BaseDocumentsBundle;
using NorriLor.Ui;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using AlvaNor.Services;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using PdfMaker;
using Svg;
using Markdig.Extensions.Alerts;
using PSC.Blazor.Components;
using SkiaSharp;
using SpreadsheetIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;

using SolvaVel.Services;

namespace LcComponents
{
	public partial class Alternative
	{
		[CascadingParameter(Name = "MainLayout")] protected MainLayout mainLayout { get; set; }

		private List<BreadcrumbItem> _breadcrumbItems = new();

		private bool wizardOverlayIsVisible { get; set; } = false;
		private string? _colorValue = "#ff0000";
		private MudBlazor.Anchor anchor { get; set; }

		/// <summary>Drawer med kriterieredigeringen — åbnes fra Kriterier-fanen.</summary>
		private bool criteriaDrawerOpen;

		/// <summary>Engangs-flag der giver kriterieredigeringen fokus første gang
		/// den renderes i drawer'en.</summary>
		private bool _focusCriteria;

		/// <summary>Undo-dybden i kriterierne da drawer'en åbnede. CloseCriteriaDrawer
		/// samler alle redigeringerne i drawer-sessionen til ét undo-skridt.</summary>
		private int _criteriaUndoDepth;

		/// <summary>Reference til kriterieredigeringen i drawer'en — bruges til
		/// at give den fokus.</summary>
		private Critaria? criteriaEditor;

		#region OverlayMethods
		public void OpenOverlay()
		{
			StateHasChanged(); // Ensure UI updates
		}
		public void CloseOverlay()
		{
			StateHasChanged();
		}

		public void OpenWizardOverlay()
		{
			wizardOverlayIsVisible = true;
			StateHasChanged();
		}

		public void CloseWizardOverlay()
		{
			wizardOverlayIsVisible = false;
			StateHasChanged(); // Ensure UI updates
		}

		private void OpenDrawer(Anchor anchor)
		{
			this.anchor = anchor;
		}

		#endregion

		#region Import Overlay

		private void ImportFromSpreadSheet(FileBytes file)
		{
			if (Path.GetExtension(file.Name) == ".csv")
			{
				Snackbar.Add(localizer["CsvNotSupportedYet"], Severity.Warning);
				return;
			}

			ImportFromNAtiveLCCbygSpreadSheet(file, null);
		}

		/// <summary>
		/// Importerer et regneark i programmets eget format til den valgte version.
		/// </summary>
		private void ImportFromNAtiveLCCbygSpreadSheet(FileBytes? file, IEnumerable<LcBasicFields>? basicfields)
		{
			var version = projectService.SelectedVersion!;
			// At least one source is required: a file, basic fields, or both.
			if (file is null && basicfields is null) { Snackbar.Add(localizer["NothingSelected"]); return; }
			var filename = file?.Name;
			LcNode? importedProject;
			try
			{
				// When only basic fields are given, an empty stream is passed and the extension is
				// null.
				using var stream = file is null ? System.IO.Stream.Null : new MemoryStream(file.Data);
				importedProject = spreadsheetService.Import(
				stream, file == null ? null : System.IO.Path.GetExtension(filename),
				basicfields, projectService.Project!,
				SpreadsheetService.ImportTargetType.Version);
			}
			catch (Exception ex) { Snackbar.Add($"{filename} {localizer[ex.Message]}"); return; }
			if (importedProject is null) { Snackbar.Add($"{filename} {localizer["Info_CouldNotLoad"]}"); return; }
			appState.AddToMruFiles(AlvaNor.Services.AppState.MruSection.ImportSpreadSheetFile, filename!);
			var flatProject = factoryService.FlattenNodetreeForUseInInput(importedProject);
			// Importen placeres i den AKTIVE version som ET enkelt reversibelt greb.
			projectService.Project!.SuspendCalculation();
			// Opens a batch so the whole import becomes one undoable step. Calculation is
			// suspended first, so adding each child does not trigger a recalculation.
			version.Memento.BeginBatch();
			foreach (var child in flatProject.Children)
			{
				if (child is LcCriteria)
				{
					// Imported criteria are merged into the version's own criteria node, which is
					// created on demand. The imported criteria node itself is not added.
					if (version.Criteria is null) version.UpdateCriteria();
					foreach (var grandchild in child.Children)
						version.Criteria.AddChild(grandchild, -1);
				}
				else
				{
					version.AddChild(child, -1);
				}
			}
			version.Memento.EndBatch();
			// Calculation is resumed only after the batch is closed, and then the project is
			// calculated once for the whole import.
			projectService.Project.ResumeCalculation();
			projectService.Project.CalculateProject();
			Snackbar.Add($"{filename} {localizer["Info_FileWasImported"]}");
		}

		#endregion

		/// <summary>Version-id'et fra URL'en (/alternative/{VersionId}).</summary>
		[Parameter]
		public string VersionId { get; set; } = string.Empty;

		protected override void OnInitialized()
		{
			norriLor.HighlightRequested += OnHelpHighlightRequested;
		}

		protected override void OnParametersSet()
		{
			ResolveRoute();
			// This runs after ResolveRoute, because a pending highlight can switch tabs only once
			// a version is selected.
			ActivateTabForHelpAnchor(norriLor.PendingHighlight);
		}

		private void OnHelpHighlightRequested(string anchor)
		{
			ActivateTabForHelpAnchor(anchor);
		}

		public void Dispose()
		{
			// Removes the handler so the service's event no longer refers to this page.
			norriLor.HighlightRequested -= OnHelpHighlightRequested;
		}

		/// <summary>Resolver URL'ens VersionId til den valgte version og sætter appState.ActiveMemento.</summary>
		private void ResolveRoute()
		{
			var version = ProjectRoutes.FindVersion(projectService.Project, VersionId);
			projectService.SetRouteSelection(version);

			if (version is null)
			{
				appState.ActiveMemento = null;
				return;
			}

			// Versionslistens memento må ikke overstyre børnene; den aktive versions memento gør.
			projectService.Project!.Versions.Memento.OverridesChildren = false;
			appState.ActiveMemento = version.Memento;
			// Override cascade into children so undo/redo stays within this version.
			appState.ActiveMemento.OverridesChildren = true;
		}

		#region Kriterier-drawer

		/// <summary>Memento for kriterierne i projektets første version.</summary>
		private LccMementoContainer? CriteriaMemento
			=> (projectService.Project?.Versions?.Children.FirstOrDefault() as LcVersion)?.Criteria?.Memento;

		private void OpenProjectCriteriaDialog()
		{
			// Records how many undo entries the criteria memento held when the drawer opened. Both
			// close and cancel work from this depth, and it falls back to 0 when there is no first
			// version or no criteria.
			_criteriaUndoDepth = CriteriaMemento?.Undoables.Count ?? 0;
			criteriaDrawerOpen = true;
			_focusCriteria = true;
		}

		/// <summary>Lukker drawer'en og samler ændringerne i kriterierne
		/// til ét undo-skridt.</summary>
		private void CloseCriteriaDrawer()
		{
			// Collapses every undo entry added since the drawer opened into one step, so a single
			// undo reverts the whole drawer session. This relies on _criteriaUndoDepth having been
			// recorded when the drawer opened.
			CriteriaMemento?.BatchSince(_criteriaUndoDepth);
			criteriaDrawerOpen = false;
		}

		/// <summary>Sætter alt i kriterierne tilbage til åbningstilstanden.</summary>
		private void CancelCriteriaDrawer()
		{
			var m = CriteriaMemento;
			// Reverting first and then clearing the redo list means the discarded edits cannot
			// come back through redo.
			if (m != null) { m.RevertSince(_criteriaUndoDepth); m.Redoables.Clear(); }
			criteriaDrawerOpen = false;
		}

		private void OnCriteriaDrawerOpenChanged(bool open)
		{
			// Lukkes drawer'en udefra, gemmes ændringerne som ved CloseCriteriaDrawer.
			if (!open && criteriaDrawerOpen) { CloseCriteriaDrawer(); return; }
			criteriaDrawerOpen = open;
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (_focusCriteria && criteriaEditor is not null)
			{
				// The flag is cleared before the await, so a render that happens during focusing
				// does not focus again. While the editor reference is still null, the flag stays
				// set and waits for the drawer content to render.
				_focusCriteria = false;
				await criteriaEditor.FocusAsync();
			}
		}

		#endregion

		#region HowPageLooks

		private async Task QuickViewDialogClosed()
		{
			await this.InvokeAsync(StateHasChanged);
		}
		private void SelectedVersionChanged()
		{
			StateHasChanged();
		}

		/// <summary>Foreslår hjælpeemnet for den valgte fane, når brugeren skifter fane.</summary>
		private void OnTabChangedByUser()
		{
			var topic = projectService.SelectedVersion?.GroupsPageTabIndex switch
			{
				0 => "grupper",
				1 => "vedligeholdsplan",
				2 => "bedoemmelse",
				_ => null,
			};
			if (topic is not null) norriLor.SuggestTopic("alternative#" + topic);
		}

		/// <summary>Skifter til den fane, der indeholder hjælpeankeret
		/// (<c>"grupper"</c>, <c>"vedligeholdsplan"</c> eller <c>"bedoemmelse"</c>).</summary>
		private void ActivateTabForHelpAnchor(string? anchor)
		{
			if (anchor is null || projectService.SelectedVersion is null) return;
			// This mapping must stay the inverse of the tab-to-topic mapping in
			// OnTabChangedByUser.
			var tab = anchor switch
			{
				"grupper" => 0,
				"vedligeholdsplan" => 1,
				"bedoemmelse" => 2,
				_ => -1
			};
			// Unknown anchors, and the tab that is already active, cause no change and no
			// re-render.
			if (tab < 0 || projectService.SelectedVersion.GroupsPageTabIndex == tab) return;
			projectService.SelectedVersion.GroupsPageTabIndex = tab;
			InvokeAsync(StateHasChanged);
		}

		private bool _EditPopIsOpen = false;
		private void ToggleOpen() => _EditPopIsOpen = !_EditPopIsOpen;

		private async Task<bool> OpenDialog(string title, string body)
		{
			var parameters = new DialogParameters { ["TheMarkDown"] = body };
			var options = new DialogOptions() { CloseOnEscapeKey = true };
			var dialog = await DialogService.ShowAsync<DialogMarkdownConfirm>(title, parameters, options);
			var result = await dialog.Result;
			// Anything other than cancelling the dialog, including Escape, counts as confirmation.
			return !result.Canceled;
		}

		#endregion
	}
}
