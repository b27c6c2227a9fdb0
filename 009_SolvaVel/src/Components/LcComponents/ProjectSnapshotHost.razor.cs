/**
 * @file src/components/LcComponents/ProjectSnapshotHost.razor.cs
 *
 * PURPOSE: Autosaves the working project to the configured
 *          IProjectSnapshotStore for crash / power-cut recovery. Watches the
 *          app-wide LcProject and writes it on a debounce.
 *
 * ARCHITECTURE NOTES:
 *   - Watches OBSERVABLE STATE only: project reference changes, ProjectDirty
 *     flips, and the host page's hidden / pagehide lifecycle.
 */

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace LcComponents;

/// <summary>Autosaves the working project to the workspace snapshot store for crash recovery.</summary>
public class ProjectSnapshotHost : ComponentBase, IAsyncDisposable
{
    [Inject] private SolvaVel.Services.SnapshotLog _log { get; set; } = null!;
    [Inject] private IJSRuntime _js { get; set; } = null!;
    [Inject] private IHostCapabilities _capabilities { get; set; } = null!;
    [Inject] private SolvaVel.Services.IProjectSnapshotStore _store { get; set; } = null!;
    [Inject] private LcServices.LcProjectService _projectService { get; set; } = null!;
    [Inject] private SolvaVel.Services.ProjectStateService _state { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    private DotNetObjectReference<ProjectSnapshotHost>? _selfRef;
    private CancellationTokenSource? _debounceCts;
    private DateTimeOffset _lastWrite = DateTimeOffset.MinValue;
    private LcModel.LcProject? _watched;
    private string? _resolvedFromLoad;      // the resolved XML of the LAST load
    private bool _dirtySinceWrite;
    private bool _announced;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        _projectService.ResolvedXmlProduced += OnResolvedXmlProduced;
        _state.ProjectChanged += OnProjectChanged;
        _state.DirtyChanged += OnDirtyChanged;
        AttachTo(_state.Project);      // a project may already be loaded
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _announced keeps the announcement and the lifecycle hookup to one run per component
        // instance.
        if (!firstRender || _announced)
            return;
        _announced = true;

        // One line, once per launch: states whether the subsystem is running.
        if (!_store.Enabled)
        {
            await AnnounceAsync("disabled by configuration");
            return;
        }

        await AnnounceAsync($"enabled - debounce={_capabilities.SnapshotDebounce.TotalSeconds:0}s "
                          + $"cap={_capabilities.SnapshotMaxStaleness.TotalSeconds:0}s");
        
        try
        {
            // Only reached when the store is enabled, so a disabled store never receives hidden or
            // pagehide calls from JS.
            _selfRef = DotNetObjectReference.Create(this);
            await _js.InvokeVoidAsync("lccSnapshotRegisterLifecycle", _selfRef);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[lcc-snapshot] lifecycle hookup failed: {ex.Message}");
        }
    }

    /// <summary>Puts a line in the process console, the snapshot log and the browser console.</summary>
    private async Task AnnounceAsync(string message)
    {
        Console.WriteLine($"[lcc-snapshot] {message}");
        _log.Add(message);
        try
        {
            await _js.InvokeVoidAsync("console.log", $"[lcc-snapshot] {message}");
        }
        catch { /* best effort - the JS trace line is a diagnostic, never load-bearing */ }
    }

    // ---- the clean/dirty seal ---------------------------------------------------

    /// <summary>
    /// Parks the resolved XML of the load that is about to happen; it is
    /// written as the clean store state once the project identity changes.
    /// </summary>
    private void OnResolvedXmlProduced(string xml)
    {
        _resolvedFromLoad = xml;
    }

    /// <summary>Project identity changed: a fresh workspace becomes the store's known state; a deletion leaves no basis for claiming one.</summary>
    private void OnProjectChanged()
    {
        AttachTo(_state.Project);

        // With no project there is nothing to write, so parked XML and any pending write are
        // dropped.
        if (_state.Project == null)
        {
            _resolvedFromLoad = null;
            _dirtySinceWrite = false;
            CancelPending();
            return;
        }

        // The parked XML is consumed once, so a later identity change without a fresh load writes
        // nothing.
        var resolved = _resolvedFromLoad;
        _resolvedFromLoad = null;
        if (resolved == null)
            return;
        _ = InvokeAsync(async () =>
        {
            // Stored with markDirty false: the freshly loaded project is the known clean state,
            // not unsaved work.
            await _store.WriteAsync(resolved, _state.FilePath, markDirty: false);
            _lastWrite = DateTimeOffset.UtcNow;
            _dirtySinceWrite = false;
        });
    }

    /// <summary>Workspace state flipped to saved: clears the store, since there is nothing to recover.</summary>
    private void OnDirtyChanged()
    {
        // Only the flip to saved clears the store; a flip to dirty is picked up through the
        // project's PropertyChanged.
        if (_state.IsDirty || _state.Project == null)
            return;
        CancelPending();                    // saved: nothing to recover
        _dirtySinceWrite = false;
        _ = InvokeAsync(async () => await _store.ClearAsync());
    }

    // ---- project observation ---------------------------------------------------

    private void AttachTo(LcModel.LcProject? project)
    {
        // Guards against subscribing twice to the same project, which would schedule every write
        // twice.
        if (ReferenceEquals(_watched, project))
            return;
        if (_watched != null)
            _watched.PropertyChanged -= OnProjectPropertyChanged;
        _watched = project;
        if (_watched != null)
            _watched.PropertyChanged += OnProjectPropertyChanged;
    }

    // Schedules a snapshot whenever the watched project turns dirty.
    private void OnProjectPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(LcModel.LcProject.ProjectDirty))
            return;
        // A flip back to clean is ignored here; OnDirtyChanged handles the saved case.
        if (_watched?.ProjectDirty != true)
            return;
        _dirtySinceWrite = true;
        ScheduleWrite();
    }

    private void ScheduleWrite()
    {
        if (!_store.Enabled || _state.Project == null)
            return;
        // Each dirty flip restarts the debounce; only the most recently scheduled write survives
        // to run.
        CancelPending();
        var cts = new CancellationTokenSource();
        _debounceCts = cts;
        var token = cts.Token;
        var debounce = _capabilities.SnapshotDebounce;
        // Measured when the write is scheduled. _lastWrite starts at MinValue, so the first dirty
        // flip after launch is always overdue and writes without waiting.
        var overdue = DateTimeOffset.UtcNow - _lastWrite >= _capabilities.SnapshotMaxStaleness;
        // The wait runs off the renderer; the write itself is marshalled back
        // to it. An overdue snapshot skips the debounce.
        _ = Task.Run(async () =>
        {
            try
            {
                if (!overdue)
                    await Task.Delay(debounce, token);
                // The overdue path never awaits the delay, so cancellation has to be checked here
                // as well as inside Task.Delay.
                if (token.IsCancellationRequested)
                    return;
                // Marshalled onto the renderer so that the project state and the _dirtySinceWrite
                // and _lastWrite fields are read and written on one context.
                await InvokeAsync(() => WriteNowAsync(token));
            }
            catch (OperationCanceledException) { }
        }, CancellationToken.None);
    }

    private async Task WriteNowAsync(CancellationToken token)
    {
        var project = _state.Project;
        // A write that runs after another write already cleared _dirtySinceWrite has nothing new
        // to store.
        if (project == null || !_dirtySinceWrite || token.IsCancellationRequested)
            return;
        var xml = XmlUtilities.XmlUtils.SerializeObjectToString(project, "project", false);
        // Serializing can take a while; a flush or a project change may have cancelled this write
        // meanwhile, and then nothing is written.
        if (token.IsCancellationRequested)
            return;
        await _store.WriteAsync(xml, _state.FilePath, markDirty: true, token);
        _lastWrite = DateTimeOffset.UtcNow;
        _dirtySinceWrite = false;
    }

    // ---- lifecycle test hooks (the same methods the JS hookup invokes) ---------

    /// <summary>Page became hidden: flush any pending write now.</summary>
    [JSInvokable]
    public Task OnHiddenAsync() => FlushAsync();

    /// <summary>Write NOW with no deadline if there is anything unwritten (test hook for the hidden path).</summary>
    public Task FlushAsync()
    {
        // Nothing unwritten means no store call, not even a cancel of the pending debounce.
        if (!_dirtySinceWrite)
            return Task.CompletedTask;
        CancelPending();
        return InvokeAsync(() => WriteNowAsync(CancellationToken.None));
    }

    /// <summary>Page hard-closed: record whether unwritten changes remained, for the next launch.</summary>
    [JSInvokable]
    public async Task OnPageHideAsync()
    {
        try
        {
            // Passes only the flag; no write is attempted while the page is going away.
            await _js.InvokeVoidAsync("lccSnapshotMarkExit", _dirtySinceWrite);
        }
        catch { /* best effort by definition - the page is going away */ }
    }

    private void CancelPending()
    {
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _debounceCts = null;
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        _projectService.ResolvedXmlProduced -= OnResolvedXmlProduced;
        _state.ProjectChanged -= OnProjectChanged;
        _state.DirtyChanged -= OnDirtyChanged;
        AttachTo(null);
        CancelPending();
        _selfRef?.Dispose();
        await ValueTask.CompletedTask;
    }
}
