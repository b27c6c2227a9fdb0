/*
 * Shows an info banner that offers to reopen or discard the last saved project snapshot, but only
 * while no project is loaded and the store holds a snapshot. After the first render, RefreshAsync
 * peeks the store into restorable. It peeks again each time ProjectStateService raises
 * ProjectChanged, so the banner follows projects being opened and closed. A restore reads the
 * snapshot XML, rebuilds the project through LcProjectService and passes it to
 * ProjectStateService; a failed rebuild clears the store and shows an error. When a marker is
 * present in session storage, the restore runs automatically once after the first render.
 */
using System.Threading.Tasks;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// Banner shown while no project is open, offering to reopen
/// or discard the last saved project snapshot.
/// </summary>
public class  ProjectRestoreOffer :  ComponentBase,  IDisposable
{
    /// <summary>
    /// Every use goes through ?., so without this cascaded shell the component still works but
    /// shows no busy overlay and sends no shell state update.
    /// </summary>
    [CascadingParameter(Name = "MainLayout")] protected IShellControl? mainLayout { get; set; }

    /// <summary>Blazor JS interface</summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Interface to the
    /// Project Resources</summary>
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;

    /// <summary>App state service</summary>
    [Inject] private AppState appState { get; set; } = null!;

    /// <summary>MudBlazor Snackbar meldingssystemet</summary>
    [Inject] private ISnackbar snackbar { get; set; } = null!;

    /// <summary>
    /// Store holding the saved project snapshot
    /// </summary>
    [Inject] private IProjectSnapshotStore snapshotStore { get; set; } = null!;

    /// <summary>Projekt state service</summary>
    [Inject] private ProjectStateService projectState { get; set; } = null!;

    /// <summary>Projekt read write service</summary>
    [Inject] private LcProjectService projectService { get; set; } = null!;

    /// <summary>The snapshot on offer, or null
    /// when there is nothing to offer.</summary>
    private SnapshotStamp? restorable;

    /// <summary>Is a restore or discard
    /// in progress</summary>
    private bool restoring;

    /// <summary>
    /// Renders nothing while a project is open or nothing is on offer. Because restorable stays
    /// null until the first RefreshAsync completes, the first render is always empty.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (restorable is null || projectService.HasProject)
            return;

        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Class", "mb-4");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert =>
        {
            alert.OpenComponent<MudStack>(5);
            alert.AddComponentParameter(6, "Row", true);
            alert.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
            alert.AddComponentParameter(8, "Justify", (Justify?)Justify.SpaceBetween);
            alert.AddComponentParameter(9, "Spacing", 4);
            alert.AddAttribute(10, "ChildContent", (RenderFragment)RenderOffer);
            alert.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderOffer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(11);
        builder.AddComponentParameter(12, "Spacing", 0);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(texts =>
        {
            texts.OpenComponent<MudText>(14);
            texts.AddComponentParameter(15, "Typo", Typo.subtitle2);
            texts.AddAttribute(16, "ChildContent", (RenderFragment)(title => title.AddContent(17, localizer["SnapshotRestoreTitle"].Value)));
            texts.CloseComponent();
            texts.AddMarkupContent(18, "\n                ");
            texts.OpenComponent<MudText>(19);
            texts.AddComponentParameter(20, "Typo", Typo.body2);
            texts.AddAttribute(21, "ChildContent", (RenderFragment)(body =>
            {
                // restorable is non-null here because BuildRenderTree returns before this point
                // when it is null. "g" is the current culture's short date and time, applied after
                // converting the stored UTC time to local time.
                body.AddContent(22, string.Format(localizer["SnapshotRestoreBody"].Value, restorable!.SavedUtc.ToLocalTime().ToString("g")));
                body.AddMarkupContent(23, "\n                    &nbsp;&mdash;&nbsp;\n                    ");
                // A null or empty file name shows the localized unnamed label instead.
                body.AddContent(24, string.IsNullOrEmpty(restorable.FileName) ? localizer["SnapshotRestoreUnnamed"].Value : restorable.FileName);
            }));
            texts.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\n            ");
        builder.OpenComponent<MudStack>(26);
        builder.AddComponentParameter(27, "Row", true);
        builder.AddComponentParameter(28, "Spacing", 2);
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<MudButton>(30);
            buttons.AddComponentParameter(31, "Variant", Variant.Filled);
            buttons.AddComponentParameter(32, "Color", Color.Primary);
            // Both buttons are disabled while a restore is running, which blocks a second click
            // during the await.
            buttons.AddComponentParameter(33, "Disabled", restoring);
            buttons.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreSnapshot));
            buttons.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, localizer["SnapshotRestoreAccept"].Value)));
            buttons.CloseComponent();
            buttons.AddMarkupContent(37, "\n                ");
            buttons.OpenComponent<MudButton>(38);
            buttons.AddComponentParameter(39, "Variant", Variant.Text);
            buttons.AddComponentParameter(40, "Disabled", restoring);
            buttons.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardSnapshot));
            buttons.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, localizer["SnapshotRestoreDiscard"].Value)));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This ProjectChanged subscription is removed again in Dispose.
    /// </summary>
    protected override void OnInitialized() => projectState.ProjectChanged += OnProjectChanged;

    /// <summary>
    /// JavaScript interop is unavailable during prerendering, so this work waits for the first real
    /// render, and later renders skip it.
    /// </summary>
    protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        await RefreshAsync();
        // Must run after RefreshAsync, because its check relies on restorable, which only
        // RefreshAsync sets.
        await RestoreAfterLanguageReloadAsync();
    }

    /// <summary>
    /// After a language change has reloaded the page, restores the offered snapshot
    /// automatically when the reload marker is present in session storage.
    /// </summary>
    /// <returns>The task behind the awaited JavaScript calls.</returns>
    private async Task RestoreAfterLanguageReloadAsync()
    {
        string? marker;
        try
        {
            // The marker is removed as soon as it is read, so it can trigger at most one automatic
            // restore.
            marker = await JS.InvokeAsync<string?>("sessionStorage.getItem", "lcc_sprogskifte");
            if (marker is not null)
                await JS.InvokeVoidAsync("sessionStorage.removeItem", "lcc_sprogskifte");
        }
        catch
        {
            // Any interop failure quietly skips the automatic restore; the banner is still
            // offered.
            return;
        }

        // Even a marker that leads to no restore has already been removed.
        if (marker is null || restorable is null || projectService.HasProject)
            return;

        await RestoreSnapshot();
    }

    /// <summary>
    /// The event may be raised outside the renderer's context, so InvokeAsync moves the refresh
    /// onto it.
    /// </summary>
    private void OnProjectChanged() => InvokeAsync(RefreshAsync);

    private async Task RefreshAsync()
    {
        // While a project is open, the store is not peeked and the offer becomes null, which hides
        // the banner.
        SnapshotStamp? snapshot = projectService.HasProject ? null : await snapshotStore.PeekAsync();
        // Skips the re-render when SnapshotStamp's == finds no change.
        if (snapshot == restorable)
            return;

        restorable = snapshot;
        StateHasChanged();
    }

    private async Task RestoreSnapshot()
    {
        restoring = true;
        mainLayout?.ShowBuzyOverlay(localizer["SnapshotRestoreWorking"]);
        // The short delay yields so the overlay can be drawn before the synchronous
        // RestoreFromSnapshot call.
        await Task.Delay(30);
        try
        {
            string? xml = await snapshotStore.ReadXmlAsync();
            // A missing XML string and a failed rebuild both end in a null project. The offered
            // file name is passed along with the XML.
            LcProject? project = xml is null ? null : projectService.RestoreFromSnapshot(xml, restorable?.FileName);
            if (project is null)
            {
                // Clears the snapshot that cannot be restored so it is not offered again. The
                // finally block still runs after this return.
                await snapshotStore.ClearAsync();
                restorable = null;
                snackbar.Add(localizer["SnapshotRestoreFailed"], Severity.Error);
                return;
            }

            // The file name is saved before the offer is cleared, because clearing it would lose
            // the name.
            string? fileName = restorable?.FileName;
            restorable = null;
            projectState.SetProject(project, fileName);
            mainLayout?.UpdateState();
            appState.Message(AppMessageType.RequestUpdate, "ProjectRestored");
        }
        finally
        {
            // Runs on success, on failure and on exceptions, so the buttons always re-enable and
            // the overlay always closes.
            restoring = false;
            mainLayout?.HideBuzyOverlay();
        }
    }

    private async Task DiscardSnapshot()
    {
        // Clearing restorable before the await hides the banner right away, even if ClearAsync is
        // slow.
        restorable = null;
        await snapshotStore.ClearAsync();
    }

    /// <inheritdoc/>
    public void Dispose() => projectState.ProjectChanged -= OnProjectChanged;
}
