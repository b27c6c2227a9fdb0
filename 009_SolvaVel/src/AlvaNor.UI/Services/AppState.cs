using LcCalculation;
using LcComponents;
using SolvaVel.Services;
using LcModel;
using LcServices;
using MudBlazor;
using System.Text.Json;

namespace AlvaNor.Services;

/// <summary>
/// Holds the application's UI/session state. Registered as a per-circuit (scoped) Blazor
/// Server service, so every user session gets its own instance. Lives in SolvaVel so the
/// interactive components can inject it directly.
/// </summary>
public class AppState : IDisposable {
    private LccMementoContainer _ActiveMemento;
    public Action<int> ResultViewTypeChanged;
    public Action<string> ProjectFileSelectedCallback;

    private readonly IPersistanceService _persistanceService;
    private readonly IUiPrefsStore _uiPrefs;

    /// <summary>
    /// The setter always refreshes the undo/redo flags and sends RequestUpdate, even when the value
    /// is null as in Reset.
    /// </summary>
    public LccMementoContainer ActiveMemento {
        get => _ActiveMemento;
        set {
            _ActiveMemento = value;
            MementoChangedState(null, null);
        }
    }

    public bool CanUndo { get; set; }
    public bool CanRedo { get; set; }
    public bool UndoDisabled { get; set; }
    public bool RedoDisabled { get; set; }

    // View type in results
    public int ResultViewType { get; set; } = 0;

    public void AdvanceResultViewType () {
        // Total is 3
        var viewType = ResultViewType;
        viewType++;
        // Cycles 0 → 1 → 2 → 0.
        ResultViewType = viewType < 3 ? viewType : 0;
        ResultViewTypeChanged?.Invoke(ResultViewType);
    }

    /// <summary>
    /// Number of edits recorded in the active project. Capture this before running a command,
    /// then pass it to <see cref="BatchUndoSince"/> / <see cref="RevertUndoSince"/> once the
    /// command settles — the mechanism for coalescing several operations into ONE undo step.
    /// </summary>
    public int UndoDepth => ActiveMemento?.Undoables.Count ?? 0;

    /// <summary>
    /// Collapse every edit recorded since <paramref name="depth"/> into a single undo step
    /// (the burst reads back as one "undo everything from here"). Balance it with a redo batch.
    /// </summary>
    public void BatchUndoSince (int depth) => ActiveMemento?.BatchSince (depth);

    /// <summary>
    /// Undo and discard every edit recorded since <paramref name="depth"/> without making them
    /// redoable — for abandoning a coalesced action that ended in error or cancellation.
    /// </summary>
    public void RevertUndoSince (int depth) => ActiveMemento?.RevertSince (depth);

    public void Undo () {
        ActiveMemento?.Undo ();
    }


    public void Redo () {
        ActiveMemento?.Redo ();
    }

    public bool ShowAlternativesAsList { get; set; }

    /// <summary>
    /// When true, the class template picker renders a list (one template per row) instead of the
    /// icon/tile grid. Persisted and shared with the alternative picker (an app note, like theme /
    /// dark mode). Flip it with <see cref="SetShowTemplatesAsListAsync"/>.
    /// </summary>
    public bool ShowTemplatesAsList { get; private set; }

    public Task SetShowTemplatesAsListAsync(bool asList) {
        ShowTemplatesAsList = asList;
        // The "1"/"0" written here is what InitThemes compares against.
        return _uiPrefs.SetAsync("lccbygtemplatesaslist", asList ? "1" : "0");
    }

    public List<LcNode> ClipboardVersions { get; set; }
    public List<LcNode> ClipboardGroups { get; set; }

    public int ClipboardGroupsCount {
        get {
            if (ClipboardGroups == null) return 0;
            return ClipboardGroups.Count;
        }
    }

    public bool ClipboardGroupsEmpty {
        get {
            if (ClipboardGroups == null) return true;
            return !ClipboardGroups.Any();
        }
    }

    public enum MruSection {
        ProjectFiles,
        ImportSpreadSheetFile,
        ImportCsvFile
    }


    public void AddToMruFiles (MruSection mruSection, string filename) {
        var mrus = new List<FileInfo>(GetMruFiles(mruSection));
        // Any existing entry for the same path is removed and re-inserted at the front, so each
        // file appears once.
        var current = mrus.FirstOrDefault(x => x.Path == filename);
        if (current != null) mrus.Remove(current);
        mrus.Insert(0, new FileInfo {
            Path = filename,
            LastModified = DateTime.Now.ToString()
        });
        // Keeps the 10 most recent entries. An 11th distinct file pushes out the oldest.
        mrus = mrus.Take(10).ToList();
        SaveMruFiles(mruSection, mrus);
    }

    public void RemoveFromMruFiles (MruSection mruSection, string filename) {
        var mrus = new List<FileInfo>(GetMruFiles(mruSection));
        var current = mrus.FirstOrDefault(x => x.Path == filename);
        if (current != null) mrus.Remove(current);
        SaveMruFiles(mruSection, mrus);
    }
    /// <summary>
    /// Save MRU files for the given section.
    /// </summary>
    /// <param name="mrus"></param>
    private void SaveMruFiles (MruSection mruSection, List<FileInfo> mrus) {
        // A null list is stored as "", which GetMruFiles reads back as an empty list.
        if (mrus == null) {
            _persistanceService.WriteString(mruSection.ToString(), "");
            return;
        }

        var jsonSettingsString = JsonSerializer.Serialize(mrus);

        // Write new json
        _persistanceService.WriteString(mruSection.ToString(), jsonSettingsString);
    }

    public List<FileInfo> GetMruFiles (MruSection mruSection) {
        var jsonSettingsString = _persistanceService.ReadString(mruSection.ToString(), "");
        if (string.IsNullOrEmpty(jsonSettingsString)) {
            return new List<FileInfo>();
        }
        try {
            return JsonSerializer.Deserialize<List<FileInfo>>(jsonSettingsString);
        } catch (Exception) {
            var def = new List<FileInfo>();

            return def;
        }
    }



    public int ClipboardVersionsCount {
        get {
            if (ClipboardVersions == null) return 0;
            return ClipboardVersions.Count;
        }
    }


    public bool ClipboardVersionsEmpty {
        get {
            if (ClipboardVersions == null) return true;
            return !ClipboardVersions.Any();
        }
    }

    public void SetClipboardVersions (IEnumerable<LcNode> nodes) {
        ClipboardVersions = new List<LcNode>();
        foreach (var node in nodes) {
            // The clipboard holds the Clone() results, not the source nodes.
            ClipboardVersions.Add((LcNode) node.Clone());
        }
    }

    public void SetClipboardGroups (IEnumerable<LcNode> nodes) {
        ClipboardGroups = new List<LcNode>();
        foreach (var node in nodes) {
            // Every clone must be an LcGroup. Otherwise the cast throws InvalidCastException.
            ClipboardGroups.Add((LcGroup) node.Clone());
        }
    }

    public int ClipboardRowsCount {
        get {
            if (ClipboardRows == null) return 0;
            return ClipboardRows.Count;
        }
    }

    public List<LcNode> ClipboardRows { get; set; }
    public void SetClipboardRows (IEnumerable<LcNode> nodes) {
        ClipboardRows = new List<LcNode>();
        // A null input leaves an empty list rather than null, so the count is 0 and
        // ClipboardRowsEmpty is true.
        if (nodes == null) return;

        foreach (var node in nodes) {
            ClipboardRows.Add((LcNode) node.Clone());
        }
    }
    public bool ClipboardRowsEmpty {
        get {
            if (ClipboardRows == null) return true;
            return !ClipboardRows.Any();
        }
    }

    public enum RowQuickFieldType {
        Sum,
        NetPresentValue,
        GwpPerM2PerYear,
    }

    /// <summary>
    /// Holds an enum member name as a string, not the enum value.
    /// </summary>
    public string CurrentRowQuickFieldType { get; set; } = nameof(RowQuickFieldType.Sum);
    // Number of rows displayed per page in the results tables view (1–50).
    // Editable from the Settings page and persisted to prefs. Initialized here so the page
    // shows MudDataGrid's standard page sizes as defaults.
    public int RowsPageRowsPerPage { get; set; } = 15;

    public bool ShowGroupsAsList { get; set; } = true;

    public double TootltipDelay { get; set; } = 500;

    public string[] SectionsBetaFilter = new string[] { "netpresentvalues", "gwp", "gwpbycode", "costsbygroup", "costsbycode", "npvversionstacked", "summednetpresentvalues", "gwpsummed" };


    public string AppName => LcConstants.AppNameAndVersion;
    public event EventHandler HelpOverlayWasToggled;
    public event EventHandler<AppMessageEventArgs> OnMessage;



    public string SaveFilename { get; set; }
    public string SaveContent { get; set; }

    public bool ShouldRender { get; set; } = true;

    public bool HelpOverlayIsVisible { get; set; }

    public void ToggleHelpOverlay () {
        HelpOverlayIsVisible = !HelpOverlayIsVisible;
        HelpOverlayWasToggled?.Invoke(this, new EventArgs());
    }


    //******* NOT AppMessages are a problem because of Interactive/Static Issues, 
    // effectiveley killing any interactivity for stat page in the future.
    public void Message (AppMessageType type, string mess) {
        // Subscribers run synchronously on the caller's thread, before Message returns.
        OnMessage?.Invoke(this, new AppMessageEventArgs { Type = type, Message = mess });
    }


    // ---------------------------------------------------------------- theme

    // Theme palette names listed in Settings. AppThemes is the single source of truth —
    // add a MudTheme there and it shows up here automatically.
    public IReadOnlyList<string> ThemeNames { get; } = AppThemes.All.Select(t => t.Name).ToList();

    public string CurrentThemeName { get; private set; } = "Moderne";
    public MudTheme CurrentTheme { get; private set; } = AppThemes.Moderne;

    /// <summary>True when the active palette is the default "Moderne" one.</summary>
    public bool IsModernTheme => CurrentThemeName == "Moderne";

    public bool IsDarkMode { get; private set; }

    /// <summary>Raised whenever the theme or the dark-mode flag changes.</summary>
    public event Action ThemeChanged;

    /// <summary>
    /// Switch to a named palette — a no-op for an unknown or already-active name —
    /// persist it, and notify. Takes effect on the next render.
    /// </summary>
    public async Task SetThemeAsync (string name) {
        var found = AppThemes.Find(name);
        // An unknown or already active name changes nothing, raises no event and writes nothing.
        if (found == null || found.Value.Name == CurrentThemeName) return;
        CurrentThemeName = found.Value.Name;
        CurrentTheme = found.Value.Theme;
        // Listeners are notified before the preference write is awaited.
        ThemeChanged?.Invoke();
        await _uiPrefs.SetAsync("lccbygtheme", CurrentThemeName);
    }

    /// <summary>Flip dark mode, persist it, and notify. Takes effect on the next render.</summary>
    public async Task ToggleDarkModeAsync () {
        IsDarkMode = !IsDarkMode;
        ThemeChanged?.Invoke();
        await _uiPrefs.SetAsync("lccbygdarkmode", IsDarkMode ? "1" : "0");
    }

    public void Reset () {
        ActiveMemento = null;
        CanUndo = false;
        CanRedo = false;
        UndoDisabled = true;
        RedoDisabled = true;
        ClipboardGroups = null;
        ClipboardRows = null;
    }

    private void InitThemes () {
        // Any failure reading the stored preferences falls back to the default light theme.
        try {
            // An unknown or missing stored name falls back to AppThemes.Default.
            var theme = AppThemes.Find(_uiPrefs.Get("lccbygtheme")) ?? AppThemes.Default;
            CurrentThemeName = theme.Name;
            CurrentTheme = theme.Theme;
            IsDarkMode = _uiPrefs.Get("lccbygdarkmode") == "1";
            ShowTemplatesAsList = _uiPrefs.Get("lccbygtemplatesaslist") == "1";
        } catch {
            CurrentThemeName = "Moderne";
            CurrentTheme = AppThemes.Moderne;
            IsDarkMode = false;
        }
    }


    #region Window title handling
    // Wired by the host's LccLauncher to MainLayout; fire/refresh via UpdateWindowTitle.
    public Action<string> SetWindowTitle { get; set; }

    /// <summary>
    /// Handles the static LccMementoContainer.StateChanged and is also called directly by the
    /// ActiveMemento setter. It reads _ActiveMemento rather than the sender, so a change in any
    /// container refreshes the flags from the active one.
    /// </summary>
    private void MementoChangedState (object sender, EventArgs e) {
        CanUndo = _ActiveMemento?.CanUndo ?? false;
        CanRedo = _ActiveMemento?.CanRedo ?? false;
        UndoDisabled = !CanUndo;
        RedoDisabled = !CanRedo;
        Message(AppMessageType.RequestUpdate, "ActiveMemento");
    }

    public void Dispose () {
        // A static event keeps its subscribers reachable, so unsubscribing here lets this
        // per-circuit instance be collected.
        LccMementoContainer.StateChanged -= MementoChangedState;
    }

    public void UpdateWindowTitle (LcProjectService projectService) {

        var titleParts = new List<string> { };

        if (projectService != null) {
            if (projectService.HasProject) {
                // "*" marks a project that has no file name yet.
                titleParts.Add(string.IsNullOrEmpty(projectService.Project.FileName) ? "*" : Path.GetFileName(projectService.Project.FileName));
            }
            if (projectService.HasProject) {
                titleParts.Add(projectService.Project.Label);
            }
        }
        titleParts.Add(LcConstants.AppNameAndVersion);

        // Example: file "x" with label "L" gives "x - L - " followed by the app name and version.
        SetWindowTitle?.Invoke(String.Join(" - ", titleParts));
    }
    #endregion

    /// <summary>
    /// Command-line state seeded by the host's launcher (desktop: <c>AppState(args, persistanceService, uiPrefs)</c>).
    /// </summary>
    #region Commandline state handling
    public AppState (string[] strings, IPersistanceService persistanceService, IUiPrefsStore uiPrefs) {
        _persistanceService = persistanceService;
        _uiPrefs = uiPrefs;
        // Both stores are assigned first, because InitThemes reads _uiPrefs. The static event is
        // subscribed last.
        ParseCommandline(strings);
        InitThemes();
        LccMementoContainer.StateChanged += MementoChangedState;
    }

    public string CmdFileName { get; set; } = null;
    public string CmdTemplateName { get; set; } = null;
    /// <summary>
    /// When set to e.g. "/reports": app jumps to that page after project is loaded 
    /// and only once. Any route is made available as home-route for this session.
    /// </summary>
    public string CmdInitialRoute { get; set; } = null;

    public void ProjectFileSelected (string path) {
        CmdFileName = path;
        ProjectFileSelectedCallback?.Invoke(path);
    }
    public bool ClosingIsAllowed { get; set; }

    public string SaveCmdParamString {
        get {

            var retLine = CmdFileName ?? "";
            // Quoted so that a path with spaces stays one argument.
            if (retLine.Contains(" ")) retLine = $"\"{retLine}\"";

            if (CmdTemplateName != null) {
                // With no file name this gives " --template T", with a leading space.
                if (!retLine.EndsWith(" ")) retLine += " ";
                retLine += $"--template {CmdTemplateName}";
            }

            return retLine;

        }
    }


    // Test for commandline args (Linux version)
    // alvanor.ui --template BØ01

    public void ParseCommandline (string[] strings) {
        // Win version straightfoward. 

        if (strings.Length == 2) {
            if (!strings[1].StartsWith("--")) {
                CmdFileName = strings[1];
            }
            return;
        }


        for (var i = 0; i < strings.Length; i++) {
            // Option names are case-insensitive, and each takes the next entry as its value. That
            // value is visited again on the next pass, but only index 1 can become the file name.
            switch (strings[i].ToLower()) {
                case "--template":
                    if (strings.Length > i + 1) {
                        CmdTemplateName = strings[i + 1];
                    }
                    break;
                case "--route":
                    if (strings.Length > i + 1) {
                        CmdInitialRoute = strings[i + 1];
                    }
                    break;
                default:
                    // Only the first argument after the program path can become the file name.
                    if (i == 1 && !strings[i].StartsWith("--")) {
                        CmdFileName = strings[i];
                    }
                    break;
            }
        }
    }

    #endregion


}
