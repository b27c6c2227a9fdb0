/*
 * Renders a help marker as a transparent popover whose open state follows the shared
 * appState.HelpOverlayIsVisible flag. On init it subscribes to overlay toggles and fetches the
 * help HTML and a friendly ID for the current page topic and Id. A plain click shows that HTML in
 * an info snackbar, and a Ctrl+Alt click opens the help edit page for the same topic. Dispose
 * removes the subscription, so appState no longer calls back into a discarded component.
 */
using System.Net.Http;
using LcInterfaces;
using AlvaNor.Services;
using SolvaVel;
using SolvaVel.Services;
using MudBlazor;
using MudExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.Extensions.Localization;

namespace LcComponents;

public class OldHelpBubble : ComponentBase, IDisposable
{
    [Inject] ILauncherService launcherService { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] HttpClient http { get; set; } = null!;
    [Inject] IHelpService helpService { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    [Inject] AppState appState { get; set; } = null!;
    
    /// <summary>
    /// Indication for the server which help to fetch
    /// For example "FormulaView/CompanyTax"
    /// </summary>
    [Parameter] public string? Uri { get; set; }

    /// <summary>
    /// For example: "IDocVariablesInExcelformulas"
    /// </summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Until OnInitializedAsync finishes, the button shows FriendlyID "0" and a click shows these
    /// initial texts.
    /// </summary>
    private string TheMarkDown { get; set; } = "## Headline<br/> her";
    private string TheHtml { get; set; } = "<h2>help</h2";
    private string FriendlyID { get; set; } = "0";
    public bool IsOpen { get; set; }
    private Snackbar? _snackbar;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPopover>(0);
        builder.AddComponentParameter(1, "Style", "background-color:transparent;");
        builder.AddComponentParameter(2, "AnchorOrigin", Origin.TopLeft);
        builder.AddComponentParameter(3, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(4, "Elevation", 0);
        builder.AddComponentParameter(5, "Open", appState.HelpOverlayIsVisible);
        // When the popover reports a change in its open state, the value is written back into
        // appState, so the shared flag and the popover stay in step.
        builder.AddComponentParameter(6, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { appState.HelpOverlayIsVisible = value; }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(popoverContent =>
        {
            popoverContent.OpenComponent<MudButton>(8);
            popoverContent.AddComponentParameter(9, "Class", "ma-0 pa-0");
            popoverContent.AddComponentParameter(10, "Style", "background-color:#ddd;");
            popoverContent.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChipClick));
            popoverContent.AddAttribute(12, "ChildContent", (RenderFragment)(buttonContent =>
            {
                buttonContent.OpenComponent<MudText>(13);
                buttonContent.AddComponentParameter(14, "Typo", Typo.h2);
                buttonContent.AddAttribute(15, "ChildContent", (RenderFragment)(textContent =>
                {
                    textContent.AddContent(16, FriendlyID);
                }));
                buttonContent.CloseComponent();
            }));
            popoverContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task ChipClick(MouseEventArgs args)
    {
        // Both Alt and Ctrl must be held. The topic comes from the page URI at click time, not at
        // init.
        if (args.AltKey && args.CtrlKey)
        {
            // Any exception from building the URL or launching it is caught and dropped, so the
            // click then does nothing visible.
            try
            {
                var url = helpService.EditPageUrl(ProjectRoutes.HelpTopic(NavigationManager.ToBaseRelativePath(NavigationManager.Uri)), Id);
                await launcherService.OpenUrlAsync(url);
            }
            catch (Exception)
            {
            }
        }
        else
        {
            // Removes the snackbar this bubble showed before, so repeated clicks leave only one of
            // its help messages on screen.
            if (_snackbar is not null)
                Snackbar.Remove(_snackbar);

            // The returned snackbar is kept for removal on the next click. The "help" key is the
            // value MudBlazor uses in duplicate checks.
            _snackbar = Snackbar.Add(TheHtml, Severity.Info, options =>
            {
                options.DuplicatesBehavior = SnackbarDuplicatesBehavior.GlobalDefault;
                options.RequireInteraction = false;
                // The duration is in milliseconds, so the message hides itself after 5 seconds;
                // RequireInteraction false allows that.
                options.VisibleStateDuration = 5000;
                options.CloseAfterNavigation = true;
            }, "help");
        }
    }

    /// <summary>
    /// 29-04-2025: Close help preview if overlay is turned off
    /// The IsOpen does not update via @OpenChanged
    /// </summary>
    private void HelpOverlayWasToggled(object? sender, EventArgs e)
    {
        // The flag is only cleared here and never set. StateHasChanged re-renders so that the
        // popover's Open picks up the new shared value.
        if (!appState.HelpOverlayIsVisible) IsOpen = false;
        StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
        // The subscription is made before the awaits, so toggles that happen during the fetch are
        // still handled.
        appState.HelpOverlayWasToggled += HelpOverlayWasToggled;

        TheHtml = await helpService.GetPopUpHelpHtml(http, ProjectRoutes.HelpTopic(NavigationManager.ToBaseRelativePath(NavigationManager.Uri)), Id);
        // Uses the same topic and Id as the HTML fetch, but this call is not awaited.
        FriendlyID = helpService.GetPopUpFriendlyID(http, ProjectRoutes.HelpTopic(NavigationManager.ToBaseRelativePath(NavigationManager.Uri)), Id);
    }

    public void Dispose()
    {
        appState.HelpOverlayWasToggled -= HelpOverlayWasToggled;
    }
}
