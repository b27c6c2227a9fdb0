using Microsoft.JSInterop;

namespace NorriLor.Ui;

/// <summary>
/// One element found by the Inspect picker. The viewport coordinates are deliberately
/// not kept — they go stale on the first scroll — so <see cref="Inside"/> carries only a
/// label for the scrollable panel that holds the element, never a rectangle that later
/// gets drawn.
/// </summary>
public sealed record InspectHit(int N, string Tag, string Text, string Suggestion, string Area = "side", string Inside = "");

/// <summary>
/// The View-checkers' whole JS surface, in one place.
///
/// Everything here defers to norriLor.js, which is loaded only on the intercepted admin
/// pages (see <c>_Host.cshtml</c> and ADR 0008) — so every call is tolerant of specifics:
/// if the script is absent (a legacy page) or the app is torn down mid-call, the method
/// degrades to an empty/false result rather than throwing out of a render.
/// </summary>
public sealed class NorriLorJs(IJSRuntime js)
{
    /// <summary>Measures anchors; ids absent from the live page are omitted from the result rather than null-filled.</summary>
    public async ValueTask<IReadOnlyList<AnchorRect>> MeasureAsync(IEnumerable<string> ids, CancellationToken ct = default)
    {
        // Only these two exceptions become an empty list. Cancellation through ct is neither, so
        // it propagates to the caller.
        try
        {
            // The ids go in as one array inside the args array. Passed alone, the string[] would
            // bind to params object?[] and spread into one JS argument per id.
            return await js.InvokeAsync<AnchorRect[]>("norriLor.measure", ct, new object?[] { ids.ToArray() });
        }
        catch (JSException) { return []; }              // script absent — nothing to draw
        catch (InvalidOperationException) { return []; } // circuit/runtime gone
    }

    /// <summary>Scrolls the element with this id into view (the previewed document's fragment refs).</summary>
    public async ValueTask ScrollToAsync(string id) => await TryInvokeAsync("norriLor.scrollTo", id);

    /// <summary>Scrolls to the preview's first fragment under this wiki-group title (the group's nav).</summary>
    public async ValueTask ScrollToGroupAsync(string title) => await TryInvokeAsync("norriLor.scrollToGroup", title);

    /// <summary>Rings the given elements; called with no ids it leaves none ringed.</summary>
    public async ValueTask HighlightAsync(params string[] ids) => await TryInvokeAsync("norriLor.highlight", new object?[] { ids });

    /// <summary>Opens another page (possibly in a new browser window).</summary>
    public async ValueTask OpenUrlAsync(string url) => await TryInvokeAsync("norriLor.openUrl", url);

    /// <summary>Makes an element draggable by its grip — panel 2's undocking (ADR 0012).</summary>
    public async ValueTask MakeWindowDraggableAsync(string elementId, string handleSelector)
        => await TryInvokeAsync("norriLor.makeDraggable", elementId, handleSelector);

    /// <summary>
    /// Arms the help picker and returns the elements it lists as <see cref="InspectHit"/>s,
    /// for <see cref="FlashInspectedAsync"/> to refer to by number. Empty when the picker
    /// script is unavailable.
    /// </summary>
    public async ValueTask<IReadOnlyList<InspectHit>> InspectAsync()
    {
        // This has the same tolerance as MeasureAsync: a missing script yields an empty list,
        // never an exception out of a render.
        try
        {
            // No token is passed here, so the call is bounded only by whatever invocation timeout
            // the runtime applies.
            return await js.InvokeAsync<InspectHit[]>("norriLor.inspect");
        }
        catch (JSException) { return []; }              // legacy page — no listener, the picker simply does nothing
        catch (InvalidOperationException) { return []; }
    }

    /// <summary>Lights one listed element until the next inspect (the check-popup's left quote icon).</summary>
    public async ValueTask FlashInspectedAsync(int n) => await TryInvokeAsync("norriLor.flashInspected", n);

    /// <summary>Copies text to the clipboard (the check-popup's "copy" button).</summary>
    public async ValueTask CopyTextAsync(string text) => await TryInvokeAsync("norriLor.copyText", text);

    /// <summary>
    /// Asks the page to watch its help elements and report back through the callback when
    /// they need measuring again.
    /// </summary>
    public async ValueTask ObserveAsync<T>(DotNetObjectReference<T> callback) where T : class
        => await TryInvokeAsync("norriLor.observe", callback);

    /// <summary>Stops the <see cref="ObserveAsync{T}"/> watch.</summary>
    public async ValueTask UnobserveAsync() => await TryInvokeAsync("norriLor.unobserve");

    /// <summary>
    /// ADR 0015. Watches for the first click anywhere on the page — capture phase, so the
    /// real handler never saw it — and reports its viewport position. The page dims nothing
    /// and takes no focus; the guide is a free window, not a gate.
    /// </summary>
    public async ValueTask GuideOnAsync<T>(DotNetObjectReference<T> callback) where T : class
        => await TryInvokeAsync("norriLor.guideOn", callback);

    /// <summary>Stops <see cref="GuideOnAsync{T}"/>.</summary>
    public async ValueTask GuideOffAsync() => await TryInvokeAsync("norriLor.guideOff");

    /// <summary>
    /// The present step's whole picture (ADR 0016 Layer 3): a short ring at the anchor, a
    /// mask with a hole cut out so the field stays the one live thing on a busy dialog, and
    /// the guide's box placed by its quadrant. Returns whether the anchor was there.
    /// </summary>
    public async ValueTask<bool> GuideSpotlightAsync(string anchorId, string field, string boxId, string placement,
        bool mask = true, bool blink = false)
        => await TryInvokeAsync<bool>("norriLor.guideSpotlight", anchorId, field, boxId, placement, mask, blink);

    /// <summary>Ends the spotlight.</summary>
    public async ValueTask GuideSpotlightOffAsync() => await TryInvokeAsync("norriLor.guideSpotlightOff");

    /// <summary>Puts an element where the guide's own quadrant rule says to, without drawing the spotlight afresh.</summary>
    public async ValueTask GuidePlaceBoxAsync(string boxId, string placement) => await TryInvokeAsync("norriLor.guidePlaceBox", boxId, placement);

    /// <summary>ADR 0016 Layer 4: clicks the authored anchor's best match, in the page that has it.</summary>
    public async ValueTask<bool> GuideClickAsync(string anchorId, string field)
        => await TryInvokeAsync<bool>("norriLor.guideClick", anchorId, field);

    /// <summary>ADR 0016 Layer 4: fills a field and tells it a person typed, so its own change handlers fire.</summary>
    public async ValueTask<bool> GuideSetValueAsync(string anchorId, string field, string value)
        => await TryInvokeAsync<bool>("norriLor.guideSetValue", anchorId, field, value);

    /// <summary>ADR 0016 Layer 5, the passive half: the condition comes true in the document the person was handed.</summary>
    public async ValueTask GuideWatchAsync<T>(string anchorId, string kind, DotNetObjectReference<T> callback) where T : class
        => await TryInvokeAsync("norriLor.guideWatch", anchorId, kind, callback);

    /// <summary>Stops <see cref="GuideWatchAsync{T}"/>.</summary>
    public async ValueTask GuideUnwatchAsync() => await TryInvokeAsync("norriLor.guideUnwatch");

    /// <summary>
    /// ADR 0016 Layer 5, the active half: from here on, anything the person clicks or changes
    /// in the host page is reported back — a description, never the thing itself. Capture and
    /// bubble, so a dialog that stops propagation does not hide its own buttons.
    /// </summary>
    public async ValueTask GuideRecordAsync<T>(DotNetObjectReference<T> callback) where T : class
        => await TryInvokeAsync("norriLor.guideRecord", callback);

    /// <summary>Stops <see cref="GuideRecordAsync{T}"/>.</summary>
    public async ValueTask GuideRecordOffAsync() => await TryInvokeAsync("norriLor.guideRecordOff");

    /// <summary>
    /// The in-flight conversation's context and step, into the browser session
    /// (ADR 0016 § 2: sessionStorage). Empty <paramref name="context"/> removes the state.
    /// Only a browser can answer for every button in the admin frame and for a close that
    /// beats any reply — exactly the seam the CMS's session stores use.
    /// </summary>
    public async ValueTask GuidePersistAsync(string context, int step) => await TryInvokeAsync("norriLor.guidePersist", context, step);

    /// <summary>The saved state from another full page of the same tab, or none.</summary>
    public async ValueTask<SavedGuide?> GuideRestoreAsync()
        => await TryInvokeAsync<SavedGuide?>("norriLor.guideRestore");

    /// <summary>An in-app navigation that reports when the page it is going to has rendered.</summary>
    public async ValueTask GuideNavigateAsync(string url) => await TryInvokeAsync("norriLor.guideNavigate", url);

    /// <summary>
    /// JSInterop fills this from the object that guideRestore returns, so its property names have
    /// to match that object's.
    /// </summary>
    public sealed record SavedGuide(string Context, int Step);

    /// <summary>
    /// Failure returns default(T): false for the bool calls and null for GuideRestoreAsync. A
    /// missing script therefore reads the same as an absent anchor or no saved guide, and callers
    /// cannot tell the two apart.
    /// </summary>
    private async ValueTask<T?> TryInvokeAsync<T>(string identifier, params object?[] args)
    {
        // args is forwarded as the params array, so each element becomes one JS argument. A lone
        // array argument has to be wrapped, as HighlightAsync does.
        try { return await js.InvokeAsync<T>(identifier, args); }
        catch (JSException) { return default; }
        catch (InvalidOperationException) { return default; }
    }

    /// <summary>
    /// This is the counterpart for calls with no result. Both failures are swallowed, so callers
    /// can await these during a render without guarding.
    /// </summary>
    private async ValueTask TryInvokeAsync(string identifier, params object?[] args)
    {
        // InvokeVoidAsync still waits for the JS call to finish, so a script that throws surfaces
        // here as a JSException and is dropped.
        try { await js.InvokeVoidAsync(identifier, args); }
        catch (JSException) { }                         // legacy page / script absent — quietly absent.
        catch (InvalidOperationException) { }           // runtime gone: done
    }
}
