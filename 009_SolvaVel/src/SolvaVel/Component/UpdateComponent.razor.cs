/*
 * Finds pool nodes that are newer than the source nodes with the same Name, and lets the user
 * replace those sources with them. Each assignment of Sources rebuilds the Updates list against
 * the current Pool. UpdateSourcesFromMaster asks for confirmation in a markdown dialog. It then
 * swaps in clones while project calculation is suspended and reloads the page.
 */
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace LcComponents;
public partial class UpdateComponent : ComponentBase {
    [Parameter]
    public IEnumerable<LcNode> Pool { get; set; }

    IEnumerable<LcNode> _sources;

    [Parameter]
    public IEnumerable<LcNode> Sources {
        get => _sources;
        // The setter recomputes Updates each time the parameter is assigned, using whatever Pool
        // holds at that moment.
        set {
            _sources = value;
            CheckForUpdates();
            StateHasChanged();
        }
    }

    List<LcNode> Updates = new();

    private void CheckForUpdates() {
        Updates.Clear();
        foreach (var source in Sources) {
            // Only pool nodes with a non-empty UUID count, and the first one whose Name matches is
            // used.
            var found = Pool.Where(s => {
                var dummy = s.UUID;   // this will throw an exception if no UUIDS found
                return (s.UUID != Guid.Empty && s.Name == source.Name);
            }
                ).FirstOrDefault();
            if (found != null) {
                DateTime? foundDate = found.Date;
                DateTime? sourceDate = source.Date;
                // This is a lifted comparison on nullable dates, so if either Date is null it is
                // false and no update is recorded.
                if (foundDate > sourceDate) {
                    Updates.Add(found);
                }
            }
        }
    }

    private async void UpdateSourcesFromMaster() {
        if (Updates.Any()) {
            // The names are joined with <br/> for the markdown dialog, and the same text is reused
            // in the success snackbar.
            var names = string.Join("<br/>", Updates.Select(u => u.Label + " (" + u.DateAsText + ")").ToList());

            string message = $"{localizer["WouldYouLikeToReplaceTheseWithNewerVersions?"]}<br/>{names}";

            bool result = await OpenDialog(localizer["UpdateAccountplans"], message);

            // If the user cancels, nothing is changed and Updates keeps its entries.
            if (result == false)
                return;

            ((LcNode)Services.Project).SuspendCalculation();
            foreach (var newplan in Updates) {
                // Each update was matched by Name against Sources, so the old plan is found here.
                // Its index and parent are read before deletion so the clone goes back into the
                // same slot.
                var oldplan = Sources.Where(s => s.Name == newplan.Name).First();
                var index = oldplan.Index;
                var parent = oldplan.Parent;
                parent.DeleteChild(oldplan, false);  // no need to reset date. We need to keep the old.
                                                     // updated plans will still just be regarded as already deleted!!!
                var newInteresting = (LcNode)newplan.Clone();
                newInteresting.Date = newplan.Date;  // clone loses date
                newInteresting.UUID = newplan.UUID;
                parent.AddChild(newInteresting, index);
            }
            // Clearing the list makes a repeated call report that there is nothing to replace.
            Updates.Clear();
            ((LcNode)Services.Project).ResumeCalculation(true);
            Snackbar.Add($"{names} {localizer["Replaced"]}", Severity.Success);
            // forceLoad reloads the current page from the server instead of navigating on the
            // client side.
            navigationManager.NavigateTo(navigationManager.Uri, forceLoad: true);
        } else {
            Snackbar.Add($"{localizer["NothingRToReplace"]}", Severity.Info);
        }
    }

    [Inject]
    IDialogService DialogService { get; set; }

    [Inject]
    ISnackbar Snackbar { get; set; }

    [Inject]
    IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }

    [Inject]
    IStringLocalizer<AppResources> localizer { get; set; }

    [Inject]
    NavigationManager navigationManager { get; set; }

    [Inject]
    LcProjectService Services { get; set; }

    /// <summary>
    /// Returns true unless the dialog is cancelled, and Escape also counts as a cancel. The body is
    /// passed as the TheMarkDown parameter.
    /// </summary>
    async Task<bool> OpenDialog(string title, string body) {
        DialogParameters parameters = new DialogParameters<DialogMarkdownConfirm>();
        parameters["TheMarkDown"] = body;
        var options = new DialogOptions() { CloseOnEscapeKey = true };
        var dialog = await DialogService.ShowAsync<DialogMarkdownConfirm>(title, parameters, options);

        var result = await dialog.Result;
        return (!result.Canceled);
    }
}
