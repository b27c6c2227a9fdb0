using LcModel;
using LcServices;
using LcServices.UserLibraries;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// The library page (route through <see cref="LibraryView"/>, and embedded in the criteria drawer).
/// It browses one kind of library through <see cref="LibraryComponent"/> and its <see cref="LibraryPage"/> tabs,
/// and it adds what a host asks for: add buttons that hand rows to <see cref="OnAddRow"/>, the rows the host
/// holds as pending (<see cref="PendingSources"/>), and <see cref="Reveal"/>. For the user's own libraries it
/// offers import from a spreadsheet, export, rename and delete (<see cref="UserLibraryService"/>).
/// It cascades itself as "LibraryTest" so the tab pages can mark and drop pending rows.
/// </summary>
public class LibraryTest : ComponentBase
{
    [Inject] private LcProjectService projectService { get; set; } = null!;
    [Inject] private UserLibraryService userLibraries { get; set; } = null!;
    [Inject] private ILcFileHandlingService fileHandling { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;

    [Parameter] public string librarymode { get; set; } = nameof(LibraryModes.MainLibraries);
    [Parameter] public string? rowtypes { get; set; }
    [Parameter] public string? filters { get; set; }

    /// <summary>Pixels above the pane; the pane takes the rest of the window unless <see cref="PaneHeight"/> is set.</summary>
    [Parameter] public string? TopMargin { get; set; }

    /// <summary>CSS height of the scrolling pane.</summary>
    [Parameter] public string? PaneHeight { get; set; }

    /// <summary>Shows an add button on every row; the row goes to <see cref="OnAddRow"/>.</summary>
    [Parameter] public bool ShowAddButton { get; set; }

    /// <summary>When false a row that is already pending is not added again.</summary>
    [Parameter] public bool AllowDuplicates { get; set; } = true;

    [Parameter] public EventCallback<LcNode> OnAddRow { get; set; }
    [Parameter] public EventCallback<LcNode> OnRemoveRow { get; set; }

    /// <summary>The rows the host has picked so far; they are marked in the list.</summary>
    [Parameter] public IReadOnlyCollection<LcNode>? PendingSources { get; set; }

    /// <summary>The row last asked for through <see cref="Reveal"/>; the tab pages highlight it.</summary>
    public LcNode? Revealed { get; private set; }

    private LibraryComponent? library;

    // A new key makes a fresh LibraryComponent, which picks its sources when it starts (mode changed, library added).
    private int _generation;

    public LibraryModes Mode =>
        Enum.TryParse<LibraryModes>(librarymode, true, out var mode) ? mode : LibraryModes.MainLibraries;

    public bool IsPending(LcNode node) => PendingSources?.Contains(node) == true;

    /// <summary>Hands a row to the host, unless it is pending already and duplicates are not allowed.</summary>
    public async Task AddRow(LcNode node)
    {
        if (!AllowDuplicates && IsPending(node))
        {
            return;
        }
        await OnAddRow.InvokeAsync(node);
    }

    public Task RemoveRow(LcNode node) => OnRemoveRow.InvokeAsync(node);

    /// <summary>Shows the row among the others of its group, with the search cleared, and marks it.</summary>
    public Task Reveal(LcNode node)
    {
        if (library == null)
        {
            return Task.CompletedTask;
        }
        Revealed = node;
        library.SearchString = null;
        library.FilterNode = node.Parent is { } parent && !UserLibraryRules.IsLibrary(parent) ? parent : null;
        LibraryPage.Refresh(library);
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!projectService.HasProject)
        {
            LandingCard.NoProject(builder, localizer["NoProjectLoaded"].Value);
            return;
        }

        builder.OpenComponent<CascadingValue<LibraryTest>>(5);
        builder.AddComponentParameter(6, "Name", "LibraryTest");
        builder.AddComponentParameter(7, "Value", this);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(9, "div");
            content.AddAttribute(10, "style", $"height:{PaneStyleHeight};overflow-y:auto;overflow-x:hidden;");

            if (Mode == LibraryModes.UserLibraries)
            {
                content.OpenRegion(11);
                RenderUserLibraryBar(content);
                content.CloseRegion();
            }

            content.OpenComponent<LibraryComponent>(12);
            content.SetKey($"{Mode}|{rowtypes}|{filters}|{_generation}");
            content.AddComponentParameter(13, "librarymode", Mode.ToString().ToLowerInvariant());
            content.AddComponentParameter(14, "rowtypes", rowtypes);
            content.AddComponentParameter(15, "filters", filters);
            content.AddComponentParameter(16, "LibraryActionmode", ShowAddButton ? nameof(LibraryActionModes.AddTo) : nameof(LibraryActionModes.Replace));
            content.AddComponentParameter(17, "ShowAddToShoppingCartButton", ShowAddButton);
            content.AddComponentParameter(18, "OnAddToCart", EventCallback.Factory.Create<LcNode>(this, AddRow));
            content.AddComponentReferenceCapture(19, value => library = (LibraryComponent)value);
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private string PaneStyleHeight =>
        !string.IsNullOrEmpty(PaneHeight) ? PaneHeight
        : int.TryParse(TopMargin, out var top) ? $"calc(100vh - {top}px)"
        : "auto";

    /// <summary>The user's libraries, each with export, rename and delete, and the import button.</summary>
    private void RenderUserLibraryBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "WrapContent", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(bar =>
        {
            foreach (var userLibrary in UserLibraryRules.UserLibraries(projectService.Project!).ToList())
            {
                bar.OpenComponent<MudChip<string>>(3);
                bar.SetKey(userLibrary);
                bar.AddComponentParameter(4, "Color", Color.Tertiary);
                bar.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => DeleteLibrary(userLibrary)));
                bar.AddAttribute(6, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(7, userLibrary.Label);
                    chip.OpenComponent<MudIconButton>(8);
                    chip.AddComponentParameter(9, "Icon", Icons.Material.Filled.Download);
                    chip.AddComponentParameter(10, "Size", Size.Small);
                    chip.AddComponentParameter(11, "title", localizer["Export"].Value);
                    chip.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportLibrary(userLibrary)));
                    chip.CloseComponent();
                    chip.OpenComponent<MudIconButton>(25);
                    chip.AddComponentParameter(26, "Icon", Icons.Material.Filled.Edit);
                    chip.AddComponentParameter(27, "Size", Size.Small);
                    chip.AddComponentParameter(28, "title", localizer["Tooltip_Rename"].Value);
                    chip.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RenameLibrary(userLibrary)));
                    chip.CloseComponent();
                }));
                bar.CloseComponent();
            }

            bar.OpenComponent<MudSpacer>(13);
            bar.CloseComponent();

            bar.OpenComponent<HelpBubble>(14);
            bar.AddComponentParameter(15, "Id", "libraries");
            bar.AddComponentParameter(16, "Title", localizer["ImportLibrary"].Value);
            bar.AddAttribute(17, "ChildContent", (RenderFragment)(bubble =>
            {
                bubble.OpenComponent<MudButton>(18);
                bubble.AddComponentParameter(19, "StartIcon", Icons.Material.Filled.Upload);
                bubble.AddComponentParameter(20, "Color", Color.Secondary);
                bubble.AddComponentParameter(21, "Variant", Variant.Filled);
                bubble.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportLibrary));
                bubble.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, localizer["ImportLibrary"].Value)));
                bubble.CloseComponent();
            }));
            bar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reads a spreadsheet as a user library: when a library with its id is there already the user chooses
    /// update, replace or add as new; the outcome is shown as a summary.
    /// </summary>
    private async Task ImportLibrary()
    {
        var file = await fileHandling.OpenBytesAsync([".xlsx"]);
        if (file == null)
        {
            Snackbar.Add(localizer["NoFileSelected"]);
            return;
        }

        UserLibraryService.ImportPreview preview;
        try
        {
            preview = userLibraries.Parse(file.Data, file.Name);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"{file.Name} {localizer[ex.Message]}", Severity.Error);
            return;
        }

        var mode = LibraryImportMode.Add;
        if (preview.Partition.ExistingUserLibrary is { } existing)
        {
            var parameters = new DialogParameters { ["LibraryName"] = existing.Label };
            var dialog = await DialogService.ShowAsync<LibraryImportChoiceDialog>(localizer["ImportLibrary"], parameters);
            var choice = await dialog.Result;
            if (choice == null || choice.Canceled || choice.Data is not LibraryImportMode chosen)
            {
                return;
            }
            mode = chosen;
        }

        LibraryImportSummary summary;
        try
        {
            summary = userLibraries.Commit(preview, mode);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"{file.Name} {localizer[ex.Message]}", Severity.Error);
            return;
        }

        _generation++;
        StateHasChanged();

        var summaryParameters = new DialogParameters { ["Summary"] = summary };
        await DialogService.ShowAsync<LibraryImportSummaryDialog>(localizer["ImportLibrary"], summaryParameters);
    }

    private async Task ExportLibrary(LcNode userLibrary)
    {
        if (await userLibraries.ExportAsync(userLibrary))
        {
            Snackbar.Add($"{userLibrary.Label} {localizer["WasSaved"]}", Severity.Info);
        }
    }

    private async Task RenameLibrary(LcNode userLibrary)
    {
        var parameters = new DialogParameters { ["CurrentText"] = userLibrary.Label };
        var dialog = await DialogService.ShowAsync<EditTextDialog>(localizer["Name"], parameters);
        var answer = await dialog.Result;
        if (answer == null || answer.Canceled)
        {
            return;
        }
        userLibraries.Rename(userLibrary, answer.Data as string);
        _generation++;
        StateHasChanged();
    }

    private async Task DeleteLibrary(LcNode userLibrary)
    {
        var parameters = new DialogParameters { ["Body"] = $"{localizer["Delete"]} {userLibrary.Label}?" };
        var dialog = await DialogService.ShowAsync<DialogConfirm>(localizer["Delete"], parameters);
        var answer = await dialog.Result;
        if (answer == null || answer.Canceled)
        {
            return;
        }
        userLibraries.Delete(userLibrary);
        Snackbar.Add($"{userLibrary.Label} {localizer["Info_WasDeleted"]}");
        _generation++;
        StateHasChanged();
    }

    public enum LibraryModes
    {
        MainLibraries,
        GwpLibraries,
        UserLibraries,
        CriteriaLibraries
    }

    public enum LibraryActionModes
    {
        AddTo, Replace, Edit
    }
}
