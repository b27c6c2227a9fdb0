using System.Threading.Tasks;

using AlvaNor.Services;

using Microsoft.JSInterop;

namespace SolvaVel.Services.Web;

/// <summary>
/// Browser face of <see cref="IClipboardService"/>, delegating to the host page's
/// Clipboard API via the <c>lccClipboardRead</c> / <c>lccClipboardWrite</c> JS
/// functions. Mirrors the <c>BrowserFileHandlingService</c> pattern: the
/// host exposes plain global JS functions and this service awaits them.
/// </summary>
public class BrowserClipboardService : IClipboardService
{
    private readonly IJSRuntime _js;

    public BrowserClipboardService(IJSRuntime js)
    {
        _js = js;
    }

    public async void WriteTextToClipboard(string text)
    {
        try
        {
            await _js.InvokeVoidAsync("lccClipboardWrite", text);
        }
        catch (JSException)
        {
            // The browser rejected the write; nothing to report from a fire-and-forget call.
        }
    }

    public async Task<string> ReadTextFromClipboard()
    {
        return await _js.InvokeAsync<string>("lccClipboardRead");
    }
}
