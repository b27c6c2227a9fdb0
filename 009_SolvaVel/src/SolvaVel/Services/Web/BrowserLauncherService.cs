using LcInterfaces;

using Microsoft.JSInterop;

namespace SolvaVel.Services.Web;

/// <summary>
/// Browser <see cref="ILauncherService"/>. The web app cannot launch an OS process from a
/// file path, so only opening a URL in a new tab is wired.
/// </summary>
public class BrowserLauncherService : ILauncherService
{
    private readonly IJSRuntime _js;

    public BrowserLauncherService(IJSRuntime js)
    {
        _js = js;
    }

    /// <summary>
    /// Reports false so callers can hide file-opening actions; OpenFileAsync does nothing.
    /// </summary>
    public bool CanOpenFiles => false;

    public Task OpenFileAsync(string filePath)
    {
        // Default-program launch is not available in the browser.
        return Task.CompletedTask;
    }

    public async Task OpenUrlAsync(string url)
    {
        // Calls window.open with "_blank" so the URL opens in a new tab.
        await _js.InvokeVoidAsync("open", url, "_blank");
    }
}
