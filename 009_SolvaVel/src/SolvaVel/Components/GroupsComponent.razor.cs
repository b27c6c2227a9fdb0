using AlvaNor.Services;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using SpreadsheetIO;
using SpreadsheetIO.Import;

namespace LcComponents
{
	public partial class GroupsComponent : ComponentBase, IDisposable
	{
		[Inject] private AppState appState { get; set; } = null!;
		[Inject] private LcProjectService projectService { get; set; } = null!;
		[Inject] private ILcFactoryService factoryService { get; set; } = null!;
		[Inject] private ISpreadsheetService spreadsheetService { get; set; } = null!;
		[Inject] private ILcFileHandlingService fileHandling { get; set; } = null!;
		[Inject] private ConverterService converters { get; set; } = null!;
		[Inject] private IDialogService DialogService { get; set; } = null!;
		[Inject] private ISnackbar Snackbar { get; set; } = null!;
		[Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
		[Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; } = null!;

		[CascadingParameter(Name = "MainLayout")] private IShellControl? mainLayout { get; set; }

		/// <summary>Only this group (the group page); all groups of the selected alternative when null.</summary>
		[Parameter] public LcNode? Group { get; set; }

		/// <summary>Opens the alternative page's group wizard (adding groups).</summary>
		[Parameter] public EventCallback OnOpenWizard { get; set; }

		/// <summary>Imports a native workbook into the alternative (Alternative.ImportFromSpreadSheet).</summary>
		[Parameter] public EventCallback<FileBytes> OnImportSpreadSheet { get; set; }

		private bool libraryDrawerOpen;
		private LcNode? libraryTarget;
		private DebouncedStateUpdater? _debouncedUpdater;

		private LcVersion? Version => projectService.SelectedVersion;

		private List<LcNode> Groups
			=> Group is not null ? new List<LcNode> { Group } : Version?.Groups.ToList() ?? new List<LcNode>();

		private static List<LcNode> Rows(LcNode group) => group.Children.Where(c => c is LcRow).ToList();

		protected override void OnInitialized()
		{
			_debouncedUpdater = new DebouncedStateUpdater(StateHasChanged, InvokeAsync);
			appState.OnMessage += OnAppStateMessage;
		}

		private void OnAppStateMessage(object? sender, AppMessageEventArgs args)
		{
			if (args.Type == AppMessageType.RequestUpdate)
			{
				_debouncedUpdater?.RequestUpdate();
			}
		}

		public void Dispose()
		{
			appState.OnMessage -= OnAppStateMessage;
			_debouncedUpdater?.Dispose();
		}

		private void Changed()
		{
			mainLayout?.UpdateState();
			StateHasChanged();
		}

		#region Values

		private void SetAmount(LcNode node, decimal? value)
		{
			node.Amount = value;
			Changed();
		}

		private void SetUnitprice(LcNode node, decimal? value)
		{
			node.Unitprice = value;
			Changed();
		}

		#endregion

		#region Groups

		private async Task ImportSpreadSheet()
		{
			var file = await fileHandling.OpenBytesAsync(new[] { ".xlsx", ".json" });
			if (file is null) return;
			await OnImportSpreadSheet.InvokeAsync(file);
			Changed();
		}

		private async Task ChooseColor(LcNode group)
		{
			var parameters = new DialogParameters { ["Node"] = group };
			var dialog = await DialogService.ShowAsync<ChooseNodeColor_Dialog>(localizer["SelectGroupColor"], parameters, new DialogOptions { CloseOnEscapeKey = true });
			await dialog.Result;
			Changed();
		}

		private async Task OpenGroupDialog(LcNode group)
		{
			var parameters = new DialogParameters { ["Group"] = (LcGroup)group };
			var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
			var dialog = await DialogService.ShowAsync<GroupDialog>(group.Label, parameters, options);
			await dialog.Result;
			Changed();
		}

		private async Task OpenInfoDialog(LcNode node)
		{
			var parameters = new DialogParameters { ["Node"] = node, ["IsEditable"] = true };
			var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
			var dialog = await DialogService.ShowAsync<NodeInfoDialog>(node.Label, parameters, options);
			await dialog.Result;
			Changed();
		}

		/// <summary>Reorders nodes of one parent (groups or rows) through NodeOrderDialog.</summary>
		private async Task OrderNodes(List<LcNode> nodes)
		{
			var parameters = new DialogParameters { ["Nodes"] = nodes.ToList() };
			var options = new DialogOptions { CloseOnEscapeKey = true };
			var dialog = await DialogService.ShowAsync<NodeOrderDialog>(localizer["Order"], parameters, options);
			await dialog.Result;
			Changed();
		}

		private async Task DeleteGroup(LcNode group)
		{
			var parameters = new DialogParameters { ["Body"] = $"{localizer["Delete"]} {group.Label}?" };
			var dialog = await DialogService.ShowAsync<DialogConfirm>(localizer["DeleteGroup"], parameters, new DialogOptions { CloseOnEscapeKey = true });
			var result = await dialog.Result;
			if (result is null || result.Canceled) return;
			var parent = group.Parent!;
			parent.Memento.BeginBatch();
			parent.DeleteChild(group, true);
			parent.Memento.EndBatch();
			Changed();
		}

		#endregion

		#region Rows

		private async Task OpenRowDetails(LcNode row)
		{
			var parameters = new DialogParameters { ["TheRow"] = row };
			var options = new DialogOptions { CloseOnEscapeKey = false, MaxWidth = MaxWidth.Large, FullWidth = true };
			var dialog = await DialogService.ShowAsync<RowDetailsDialog>(row.Label, parameters, options);
			await dialog.Result;
			Changed();
		}

		private void DeleteRow(LcNode row)
		{
			var group = row.Parent!;
			group.Memento.BeginBatch();
			group.DeleteChild(row, true);
			group.Memento.EndBatch();
			Changed();
		}

		/// <summary>A new empty row (acquisition, maintenance and restoration).</summary>
		private Task NewRow(LcNode group)
		{
			var row = factoryService.CreateRow(LcConstants.LcRowtypeEnum.acquiremaintainrestore, true);
			row.Name = localizer["NewRow"];
			return InsertRows(group, new List<LcNode> { row });
		}

		private void OpenLibrary(LcNode group)
		{
			libraryTarget = group;
			libraryDrawerOpen = true;
		}

		private async Task OnLibraryRowSelected(LcNode source)
		{
			libraryDrawerOpen = false;
			if (libraryTarget is null) return;
			await InsertRows(libraryTarget, new List<LcNode> { factoryService.Clone(source) });
		}

		/// <summary>Rows from pasted text: ClipboardImportDialog maps the columns, the importer builds the rows.</summary>
		private async Task PasteRows(LcNode group)
		{
			var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
			var dialog = await DialogService.ShowAsync<ClipboardImportDialog>(localizer["ImportFromClipboard"], options);
			var result = await dialog.Result;
			if (result is null || result.Canceled || result.Data is not LcBasicFieldsImportResult imported) return;
			LcNode? tree;
			try
			{
				tree = spreadsheetService.Import(Stream.Null, null, imported.Rows, projectService.Project!,
					SpreadsheetService.ImportTargetType.Version);
			}
			catch (Exception ex) { Snackbar.Add(localizer[ex.Message], Severity.Error); return; }
			var rows = tree?.FlatRows.ToList() ?? new List<LcNode>();
			if (rows.Count == 0) { Snackbar.Add(localizer["Info_CouldNotLoad"], Severity.Warning); return; }
			foreach (var row in rows) row.Parent?.Children.Remove(row);
			await InsertRows(group, rows);
		}

		/// <summary>Lets the user adjust amounts and unit prices (InsertRowsDialog), then adds the rows as one undo step.</summary>
		private async Task InsertRows(LcNode group, List<LcNode> rows)
		{
			var parameters = new DialogParameters { ["Rows"] = rows, ["Replace"] = false };
			var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Large, FullWidth = true };
			var dialog = await DialogService.ShowAsync<InsertRowsDialog>(localizer["InsertRows"], parameters, options);
			var result = await dialog.Result;
			if (result is null || result.Canceled || rows.Count == 0) return;
			group.Memento.BeginBatch();
			foreach (var row in rows)
			{
				group.AddChild(row, -1);
			}
			group.Memento.EndBatch();
			Snackbar.Add($"{rows.Count} {localizer["RowsInserted"]}", Severity.Normal);
			Changed();
		}

		#endregion
	}
}
