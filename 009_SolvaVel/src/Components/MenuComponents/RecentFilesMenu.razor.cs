/*
 * Shows a dense MudBlazor menu of recently opened files and opens the one the user picks. The list
 * loads after the first render and reloads whenever the project state service reports a project or
 * dirty change. Those handlers are removed in Dispose. Choosing an entry first asks to confirm
 * unloading the current project, then either runs the post-open step with the cascaded layout or
 * reports an error and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class RecentFilesMenu : ComponentBase, IDisposable
{
  [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = default!;
  [Inject] private AppState appState { get; set; } = default!;
  [Inject] private ProjectOpenFlow opener { get; set; } = default!;
  [Inject] private LcProjectService projectService { get; set; } = default!;
  [Inject] private ProjectStateService projectState { get; set; } = default!;
  [Inject] private ILcFileHandlingService fileHandling { get; set; } = default!;

  [CascadingParameter(Name = "MainLayout")] protected IShellControl mainLayout { get; set; } = default!;

  /// <summary>
  /// Starts empty, so a render before loading never sees null. LoadAsync replaces the whole list
  /// rather than changing it.
  /// </summary>
  private IReadOnlyList<string> recentFiles = Array.Empty<string>();
  /// <summary>
  /// Becomes true after the first LoadAsync, even a failed one, and ends the placeholder item.
  /// </summary>
  private bool loaded;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudMenu>(0);
    builder.AddComponentParameter(1, "Label", (string)localizer["LatestFiles"]);
    builder.AddComponentParameter(2, "Dense", true);
    // Passing the method as the child fragment means the items are rebuilt from the current list
    // on each render.
    builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildMenuItems);
    builder.CloseComponent();
  }

  private void BuildMenuItems(RenderTreeBuilder builder)
  {
    if (!loaded)
    {
      builder.OpenComponent<MudMenuItem>(4);
      builder.AddComponentParameter(5, "Disabled", true);
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(7, "…")));
      builder.CloseComponent();
      return;
    }
    if (recentFiles.Count == 0)
    {
      builder.OpenComponent<MudMenuItem>(8);
      builder.AddComponentParameter(9, "Disabled", true);
      builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, (string)localizer["NoRecentFiles"])));
      builder.CloseComponent();
      return;
    }
    foreach (string entry in recentFiles)
    {
      string current = entry;
      builder.OpenComponent<MudMenuItem>(12);
      builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecent(current)));
      // The tooltip carries the path, while the visible label uses the display name.
      builder.AddComponentParameter(14, "title", ProjectOpenFlow.RecentPath(current));
      builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(16, ProjectOpenFlow.RecentDisplayName(current))));
      builder.CloseComponent();
    }
  }

  protected override void OnInitialized()
  {
    projectState.ProjectChanged += Refresh;
    projectState.DirtyChanged += Refresh;
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (!firstRender)
      return;
    await LoadAsync();
    StateHasChanged();
  }

  private void Refresh()
  {
    // The events can arrive off the renderer's context, so InvokeAsync runs the load and re-render
    // there. The task is discarded so the handler returns at once.
    _ = InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });
  }

  private async Task LoadAsync()
  {
    try
    {
      // When recent files are unsupported, GetRecentFilesAsync is never called and the list stays
      // empty.
      recentFiles = await fileHandling.SupportsRecentFilesAsync()
        ? await fileHandling.GetRecentFilesAsync()
        : Array.Empty<string>();
    }
    catch (Exception)
    {
      // Any failure falls back to an empty list, which shows the "NoRecentFiles" item instead of
      // throwing.
      recentFiles = Array.Empty<string>();
    }
    loaded = true;
  }

  private async Task OpenRecent(string entry)
  {
    // If the user declines to unload the current project, nothing is opened.
    if (!await opener.ConfirmUnloadAsync())
      return;
    // A null result means nothing was opened. The message joins the entry's display name, the
    // localized text and the service's last error.
    if (await fileHandling.OpenRecentAsync(entry) == null)
    {
      appState.Message(AppMessageType.Error,
        $"{ProjectOpenFlow.RecentDisplayName(entry)} {localizer["NothingLoaded"]} {projectService.LastError}");
      await LoadAsync();
      return;
    }
    opener.AfterOpen(mainLayout);
  }

  public void Dispose()
  {
    // These must match the subscriptions in OnInitialized. Otherwise the service keeps calling
    // Refresh on a disposed component.
    projectState.ProjectChanged -= Refresh;
    projectState.DirtyChanged -= Refresh;
  }
}
