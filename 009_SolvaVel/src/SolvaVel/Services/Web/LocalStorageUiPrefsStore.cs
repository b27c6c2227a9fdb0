using AlvaNor.Services;

using Microsoft.JSInterop;

namespace SolvaVel.Services.Web;

/// <summary>
/// Browser <c>localStorage</c>-backed implementation of <see cref="IUiPrefsStore"/>.
/// Reads use a synchronous interop call when the host offers one; read failures count as
/// an unset value. Writes are best-effort.
/// </summary>
public class LocalStorageUiPrefsStore : IUiPrefsStore
{
    private readonly IJSRuntime _js;

    public LocalStorageUiPrefsStore(IJSRuntime js)
    {
        _js = js;
    }

    public string? Get(string key)
    {
        try
        {
            // Only an in-process runtime allows a synchronous call. On any other runtime Get
            // always returns null.
            if (_js is IJSInProcessRuntime inProcess)
            {
                string? value = inProcess.Invoke<string?>("localStorage.getItem", key);
                // An empty stored string counts as unset, the same as a missing key.
                return string.IsNullOrEmpty(value) ? null : value;
            }
        }
        catch
        {
            // localStorage unavailable (privacy mode, missing interop) -> treat as unset.
        }

        return null;
    }

    public async Task SetAsync(string key, string? value)
    {
        try
        {
            // A null value removes the key, because localStorage.setItem would otherwise store the
            // text "null".
            if (value is null)
            {
                await _js.InvokeVoidAsync("localStorage.removeItem", key);
            }
            else
            {
                await _js.InvokeVoidAsync("localStorage.setItem", key, value);
            }
        }
        catch
        {
            // Best-effort persistence; never surface storage failures to the UI.
        }
    }
}
