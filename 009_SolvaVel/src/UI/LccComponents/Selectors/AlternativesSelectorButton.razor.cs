/*
 * Shows an icon button inside a tooltip that opens a dialog for choosing which project versions to
 * include. The choice is then written onto each version's Exclude flag. The dialog receives an
 * empty HashSet, and the chosen versions are read back from that same set once it closes. An empty
 * choice is rejected with an error snackbar. When ForceReloadOnAlternativesSelect is set, the
 * navigation service goes back and then forward after the new flags are applied.
 */
using SolvaVel.Resources.ResourceFiles;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents;

public class AlternativesSelectorButton : ComponentBase
{
    [Inject]
    private AppNavigationService appNavigationService {get;set;}
    [Inject]
    private ISnackbar Snackbar { get; set; }
    [Inject]
    private AppState appState { get; set; }
    [Inject]
    private LcProjectService projectService { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }
    [Inject]
    private NavigationManager navigationManager { get; set; }
    [Inject]
    private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }
    [Parameter]
    public bool ForceReloadOnAlternativesSelect { get; set; }

    private async Task<bool> OpenAlternativesSelectorDialog()
    {
        // Nothing else writes to this set here, so only items the dialog adds to this exact
        // instance are seen after it closes.
        var selectedItems = new System.Collections.Generic.HashSet<LcModel.LcNode>();
        var parameters = new DialogParameters { ["TheSelectedItems"] = selectedItems };
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            CloseButton = true,
        };

        var dialogResult = await DialogService.ShowAsync<AlternativesSelector_Dialog>(localizer["ChooseAlternatives"], parameters,options);
        var res = await dialogResult.Result;

        if (!res.Canceled)
        {
            // This is a deferred query, so each Contains call below filters the set for nulls
            // again.
            var selected = selectedItems.Where(c => c is not null);
            // When nothing non-null was chosen, the method returns true but leaves every Exclude
            // flag as it was.
            if(selected.Any() is false)
            {
                Snackbar.Add(localizer["YouMustSelectAtLeastOneAlternative"], Severity.Error);
                return !res.Canceled;
            }

            // Apply selection to all alternatives
            foreach (var item in projectService.Project.Versions.Children)
            {
                item.Exclude = !selected.Contains(item);
            }
            

            // This runs only after a non-empty selection was applied, so the back-then-forward
            // navigation happens with the new exclusions already set.
            if (ForceReloadOnAlternativesSelect)
            {
                appNavigationService.GoBack(navigationManager);
                appNavigationService.GoForward(navigationManager);
            }
        }
        // True means the dialog was confirmed, including a rejected empty choice. When the method
        // is used as the click handler, the event callback discards the bool.
        return !res.Canceled;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", (string)tooltipLocalizer["ChooseAlternatives"]);
        builder.AddComponentParameter(2, "Delay", appState.TootltipDelay);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIconButton>(4);
            tooltipBuilder.AddComponentParameter(5, "Color", Color.Secondary);
            tooltipBuilder.AddComponentParameter(6, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><polygon points=\"12.03,6.3 11.97,6.3 10.95,9.19 13.05,9.19\"/><rect height=\"5\" width=\"2\" x=\"3\" y=\"17\"/><path d=\"M12,15c3.31,0,6-2.69,6-6s-2.69-6-6-6S6,5.69,6,9S8.69,15,12,15z M11.37,5h1.25l2.63,7h-1.21l-0.63-1.79h-2.83L9.96,12 H8.74L11.37,5z\"/><rect height=\"5\" width=\"2\" x=\"7\" y=\"17\"/><rect height=\"5\" width=\"2\" x=\"11\" y=\"17\"/><rect height=\"5\" width=\"6\" x=\"15\" y=\"17\"/></g></g>");
            tooltipBuilder.AddComponentParameter(7, "Class", "ma-2");
            tooltipBuilder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OpenAlternativesSelectorDialog)));
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
