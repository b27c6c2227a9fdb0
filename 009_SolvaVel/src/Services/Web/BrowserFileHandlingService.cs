/*
 * Connects project opening and saving to JavaScript functions on the host page. Files come back
 * from JS as a name plus base64 content, which is decoded to UTF-8 XML and passed to Load; Load
 * reads it through the project service and puts the result in the shared project state. Saving
 * serializes the project held in that state to base64 XML and hands it to JS. SaveAsync falls back
 * to SaveAsAsync when there is no path or no live handle. Recent-file entries are strings that
 * only JS interprets, and examples come from embedded documents.
 */
using System.Text;
using System.Text.Json.Serialization;

using BaseDocumentsBundle;

using LcModel;

using LcServices;

using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using MudBlazor;

using SolvaVel.Resources.ResourceFiles;

namespace SolvaVel.Services.Web;

public class BrowserFileHandlingService : ILcFileHandlingService
{
    /// <summary>
    /// Used when loading a file whose name has no extension, and appended to the name suggested for
    /// Save As.
    /// </summary>
    private const string ProjectExtension = ".lccxml";
    private readonly IJSRuntime _js;
    private readonly LcProjectService _projectService;
    private readonly ProjectStateService _state;
    private readonly ISnackbar _snackbar;
    private readonly IStringLocalizer<AppResources> _localizer;

    public BrowserFileHandlingService(
        IJSRuntime js,
        LcProjectService projectService,
        ProjectStateService state,
        ISnackbar snackbar,
        IStringLocalizer<AppResources> localizer)
    {
        _js = js;
        _projectService = projectService;
        _state = state;
        _snackbar = snackbar;
        _localizer = localizer;
    }

    public async Task<LcProject?> OpenAsync()
    {
        // JS returns null when no file was picked. The content arrives as base64 text because the
        // interop only carries strings.
        JsFile? file = await _js.InvokeAsync<JsFile?>("lccFileOpen");
        if (file is null)
        {
            return null; // user cancelled
        }

        // The extension is taken from the file name so the project service can choose how to read
        // the XML.
        string xml = Encoding.UTF8.GetString(Convert.FromBase64String(file.Content));
        LcProject? project = Load(xml, Path.GetExtension(file.Name), file.Name);
        if (project is null)
        {
            // The error line is built from the file name, the localized message and the project
            // service's last error.
            _snackbar.Add($"{file.Name} {_localizer["NothingLoaded"]} {_projectService.LastError}", Severity.Error);
            return null;
        }

        await _js.InvokeVoidAsync("lccFileOpened"); // only a file that loaded goes into the recent list
        return project;
    }

    /// <summary>
    /// The common tail of opening: read the XML into a project and put it in service.
    ///
    /// A file saved by a <em>newer</em> build is refused with a message over the snackbar;
    /// any other failure to load returns nothing.
    /// </summary>
    private LcProject? Load(string xml, string? extension, string name)
    {
        // A missing or empty extension falls back to ProjectExtension, so a name such as "data" is
        // loaded as ".lccxml".
        LcServiceCode code = _projectService.LoadProjectFromString(xml, string.IsNullOrEmpty(extension) ? ProjectExtension : extension);
        if (code == LcServiceCode.SelectedProjectIsNewer)
        {
            _snackbar.Add("Filen er gemt med en nyere version af LCCbyg.", Severity.Error);
            return null;
        }
        if (code != LcServiceCode.Ok)
        {
            return null;
        }

        // Only reached when loading returned Ok. The prepared project goes into shared state with
        // its name, and the save methods later read the project from that state.
        LcProject project = _projectService.PrepareLoadedProject(name);
        _state.SetProject(project, name);
        return project;
    }

    public async Task<FileBytes?> OpenBytesAsync(string[] extensions)
    {
        // Extensions are joined into a comma-separated accept list, so [".xlsx", ".csv"] becomes
        // ".xlsx,.csv".
        string accept = string.Join(",", extensions);
        JsFile? file = await _js.InvokeAsync<JsFile?>("lccOpenBytes", accept);
        return file is null ? null : new(file.Name, Convert.FromBase64String(file.Content));
    }

    public async Task<bool> SaveAsync()
    {
        if (_state.Project is null)
        {
            return false;
        }

        // Saves in place only when state has a path and JS still holds a handle. Without a path,
        // the JS call is skipped.
        bool hasHandle = !string.IsNullOrEmpty(_state.FilePath) && await _js.InvokeAsync<bool>("lccFileHasHandle");
        if (!hasHandle)
        {
            return await SaveAsAsync();
        }

        // A null result leaves the state unsaved.
        string? result = await _js.InvokeAsync<string?>("lccFileSave", SerializeProjectBase64());
        if (result is null)
        {
            return false;
        }

        _state.MarkSaved();
        return true;
    }

    public async Task<bool> SaveAsAsync()
    {
        if (_state.Project is null)
        {
            return false;
        }

        // The suggestion is the stem of the current path, or "projekt". For example,
        // "C:/x/hus.lccxml" gives "hus.lccxml".
        string suggestion = string.IsNullOrEmpty(_state.FilePath)
            ? "projekt"
            : Path.GetFileNameWithoutExtension(_state.FilePath);
        string suggestedName = suggestion + ProjectExtension;

        string? displayName =
            await _js.InvokeAsync<string?>("lccFileSaveAs", SerializeProjectBase64(), suggestedName);
        if (displayName is null)
        {
            return false;
        }

        // State takes the name JS reports, which can differ from the suggestion.
        _state.MarkSaved(displayName);
        return true;
    }

    public async Task<bool> SaveBytesAsAsync(byte[] data, string suggestedName, string contentType)
    {
        string? displayName = await _js.InvokeAsync<string?>(
            "lccFileSaveBytesAs",
            Convert.ToBase64String(data),
            suggestedName,
            contentType);
        return displayName is not null;
    }

    public async Task<bool> SupportsRecentFilesAsync()
    {
        try
        {
            // If the JS call throws, recent files count as unsupported.
            return await _js.InvokeAsync<bool>("lccRecentSupported");
        }
        catch (JSException)
        {
            return false;
        }
    }

    public async Task<IReadOnlyList<string>> GetRecentFilesAsync()
    {
        try
        {
            return await _js.InvokeAsync<string[]>("lccRecentList");
        }
        catch (JSException)
        {
            return Array.Empty<string>();
        }
    }

    public static string RecentDisplayName(string entry)
    {
        // The display part is the text before the first '|'. A separator at index 0, or none at
        // all, returns the whole entry, so "|abc" stays "|abc".
        int separator = entry.IndexOf('|');
        return separator > 0 ? entry[..separator] : entry;
    }

    public async Task<LcProject?> OpenRecentAsync(string entry)
    {
        JsFile? file;
        try
        {
            // An interop failure is treated like a null file and produces the warning.
            file = await _js.InvokeAsync<JsFile?>("lccRecentOpen", entry);
        }
        catch (JSException)
        {
            file = null;
        }

        if (file is null)
        {
            _snackbar.Add("Filen kunne ikke åbnes igen. Åbn den forfra med mappe-ikonet.", Severity.Warning);
            return null;
        }

        string xml = Encoding.UTF8.GetString(Convert.FromBase64String(file.Content));
        // Unlike OpenAsync, this path shows no snackbar when loading fails and does not call
        // lccFileOpened.
        return Load(xml, Path.GetExtension(file.Name), file.Name);
    }

    public Task<IReadOnlyList<ExampleInfo>> GetExamplesAsync()
    {
        // Display name is just the file name without its extension.
        IReadOnlyList<ExampleInfo> examples = Documents.GetProjectTemplateNames()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .Select(n => new ExampleInfo(Path.GetFileNameWithoutExtension(n), n))
            .ToList();
        // The work is synchronous, so it is wrapped in a completed task.
        return Task.FromResult(examples);
    }

    public Task<LcProject?> OpenExampleAsync(ExampleInfo example)
    {
        string? xml = Documents.GetResourceAsString(example.FileName);
        if (xml is null)
        {
            return Task.FromResult<LcProject?>(null);
        }

        // Examples are always project files, so the project extension is passed as is and
        // no file name is recorded.
        LcProject? example_result = Load(xml, ProjectExtension, null);
        return Task.FromResult(example_result);
    }

    private string SerializeProjectBase64()
    {
        // The null-forgiving operator relies on both save paths having already returned when
        // Project is null.
        string xml = XmlUtilities.XmlUtils.SerializeObjectToString(_state.Project!, "project", false);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
    }

    /// <summary>
    /// Maps the "name" and "content" JSON fields of the objects JS returns.
    /// </summary>
    private sealed record JsFile(
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("content")] string Content);
}
