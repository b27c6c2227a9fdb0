using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace LcComponents
{
	/// <summary>
	/// The project's alternatives (route "alternatives"): one AlternativeCard per version. The page is the
	/// cards' <see cref="IAlternativesHost"/>: it clones and deletes alternatives.
	/// </summary>
	public partial class Alternatives : IAlternativesHost
	{
		[CascadingParameter(Name = "MainLayout")] protected IShellControl? mainLayout { get; set; }

		private IEnumerable<LcVersion> Versions
			=> projectService.Project?.Versions?.Children.OfType<LcVersion>().ToList() ?? new List<LcVersion>();

		protected override void OnParametersSet()
		{
			projectService.SetRouteSelection();
			// Undo/redo works on the list of alternatives and the edits in their cards here.
			if (projectService.Project is not null)
			{
				projectService.Project.Versions.Memento.OverridesChildren = true;
				appState.ActiveMemento = projectService.Project.Versions.Memento;
			}
		}

		/// <summary>Inserts a copy of the alternative right after it.</summary>
		public void CloneVersion(LcVersion version)
		{
			var versions = projectService.Project!.Versions;
			versions.Memento.BeginBatch();
			var copy = factoryService.AddCloneToParent(version, versions, versions.Children.IndexOf(version) + 1);
			versions.Memento.EndBatch();
			Snackbar.Add($"{copy.Label} {localizer["WasCreated"]}", Severity.Normal);
			Changed();
		}

		/// <summary>Deletes the alternative after a confirmation; the last one stays.</summary>
		public async void DeleteVersion(LcVersion version)
		{
			var versions = projectService.Project!.Versions;
			if (versions.Children.Count < 2)
			{
				Snackbar.Add(localizer["CannotDeleteLastAlternative"], Severity.Warning);
				return;
			}
			var parameters = new DialogParameters { ["Body"] = $"{localizer["Delete"]} {version.Label}?" };
			var dialog = await DialogService.ShowAsync<DialogConfirm>(localizer["DeleteAlternative"], parameters, new DialogOptions { CloseOnEscapeKey = true });
			var result = await dialog.Result;
			if (result is null || result.Canceled) return;
			versions.Memento.BeginBatch();
			versions.DeleteChild(version, true);
			versions.Memento.EndBatch();
			Changed();
		}

		private void Changed()
		{
			mainLayout?.UpdateState();
			InvokeAsync(StateHasChanged);
		}
	}
}
