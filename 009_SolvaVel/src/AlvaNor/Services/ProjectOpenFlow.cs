using LcComponents;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using SolvaVel.Services.Web;
using LcServices;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace AlvaNor.Services;

// OpenProject
//  the shared parts of the "open project" action: the unsaved-changes prompt
//  and the navigation after a project was opened.
public sealed class ProjectOpenFlow
{
    private readonly LcProjectService _projectService;
    private readonly ProjectStateService _projectState;
    private readonly AppState _appState;
    private readonly IDialogService _dialogs;
    private readonly IStringLocalizer<AppResources> _localizer;
    private readonly NavigationManager _navigation;

    public ProjectOpenFlow(
        LcProjectService projectService,
        ProjectStateService projectState,
        AppState appState,
        IDialogService dialogs,
        IStringLocalizer<AppResources> localizer,
        NavigationManager navigation)
    {
        _projectService = projectService;
        _projectState = projectState;
        _appState = appState;
        _dialogs = dialogs;
        _localizer = localizer;
        _navigation = navigation;
    }

    // a dirty project first gets the unsaved-changes prompt; declining
    // cancels the operation, otherwise AppState is reset for the fresh project.
    public async Task<bool> ConfirmUnloadAsync()
    {
        // The prompt appears only for a loaded, dirty project; otherwise the method goes straight
        // to the reset.
        if (_projectService.HasProject && _projectState.IsDirty)
        {
            var parameters = new DialogParameters { ["TheMarkDown"] = _localizer["Prompt_CloseProject"].Value };
            var dialog = await _dialogs.ShowAsync<DialogMarkdownConfirm>(_appState.AppName, parameters,
                new DialogOptions { CloseOnEscapeKey = true });
            var result = await dialog.Result;
            // A null result counts as declining, and AppState is left untouched.
            if (result is null || result.Canceled)
                return false;
        }
        // Reset happens even when no project was loaded.
        _appState.Reset();
        return true;
    }

    // the common tail of every open path: pick a display route,
    // refresh the title bar + shell, and navigate there.
    public void AfterOpen(IShellControl? shell)
    {
        // CmdInitialRoute is used once: it is cleared here, so later opens fall back to
        // "alternatives".
        var route = _appState.CmdInitialRoute;
        _appState.CmdInitialRoute = null;
        _appState.UpdateWindowTitle(_projectService);
        shell?.UpdateState();
        // replace:false adds a history entry, and forceLoad:false keeps the app loaded instead of
        // reloading the page.
        _navigation.NavigateTo(string.IsNullOrEmpty(route) ? "alternatives" : route, replace: false, forceLoad: false);
    }

    // a recent-files entry can be a full display path:
    // show just the file name; the path is kept for opening.
    public static string RecentDisplayName(string entry)
    {
        // For example, "C:\Projects\a.lcc" is shown as "a.lcc"; an entry without a separator is
        // shown as it is.
        var display = BrowserFileHandlingService.RecentDisplayName(entry);
        return display.Contains('\\') || display.Contains('/') ? Path.GetFileName(display) : display;
    }

    public static string? RecentPath(string entry)
    {
        var display = BrowserFileHandlingService.RecentDisplayName(entry);
        // Null means the entry is only a name with no path to open.
        return display.Contains('\\') || display.Contains('/') ? display : null;
    }
}
