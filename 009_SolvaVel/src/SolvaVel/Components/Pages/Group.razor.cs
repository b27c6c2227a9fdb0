using LcModel;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SolvaVel.Services;

namespace LcComponents
{
	/// <summary>One group of an alternative (ProjectRoutes.Group): its details and its rows.</summary>
	public partial class Group
	{
		private List<BreadcrumbItem> _breadcrumbItems = new();

		[Parameter] public string VersionId { get; set; } = string.Empty;
		[Parameter] public string GroupId { get; set; } = string.Empty;

		private LcNode? SelectedGroup => projectService.SelectedVersion?.SelectedNode;

		protected override void OnParametersSet()
		{
			ResolveRoute();
		}

		/// <summary>Resolves the URL's keys to the selected version and group; undo/redo works within the version.</summary>
		private void ResolveRoute()
		{
			var version = ProjectRoutes.FindVersion(projectService.Project, VersionId);
			var group = ProjectRoutes.FindGroup(version, GroupId);
			projectService.SetRouteSelection(version, group);
			_breadcrumbItems.Clear();
			if (version is null || group is null)
			{
				appState.ActiveMemento = null;
				return;
			}
			projectService.Project!.Versions.Memento.OverridesChildren = false;
			appState.ActiveMemento = version.Memento;
			appState.ActiveMemento.OverridesChildren = true;
			_breadcrumbItems.Add(new BreadcrumbItem(projectService.Project.Label, "alternatives"));
			_breadcrumbItems.Add(new BreadcrumbItem(version.Label, ProjectRoutes.Alternative(version)));
			_breadcrumbItems.Add(new BreadcrumbItem(group.Label, ProjectRoutes.Group(version, group)));
		}
	}
}
