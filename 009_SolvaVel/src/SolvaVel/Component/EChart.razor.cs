/*
 * Draws a chart for a table result by handing the option string and the table data to a JavaScript
 * module, which is imported on first use and then cached. Drawing runs after every render but is
 * skipped when a signature of the inputs and the Result instance are unchanged. The JavaScript
 * side reports point clicks back through Klikket, which raises OnPointClicked. Each draw's error
 * text, or null, is passed on through ErrorChanged. After a successful draw the chart can be
 * exported as an image, and disposal releases both the chart and the module.
 */
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace LcComponents;

public partial class EChart : ComponentBase, IAsyncDisposable {

    [Parameter]
    public string Option { get; set; }

    [Parameter]
    public TableResult Result { get; set; }

    [Parameter]
    public IReadOnlyDictionary<string, string> Colors { get; set; }

    [Parameter]
    public string Locale { get; set; }

    [Parameter]
    public string MoneyUnit { get; set; }

    [Parameter]
    public EventCallback<(string Column, string Value)> OnPointClicked { get; set; }

    [Parameter]
    public EventCallback<string> ErrorChanged { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender) {
        await Draw();
    }

    /// <summary>CSS-højde for diagrammets div (f.eks. "60vh" eller "500px").</summary>
    [Parameter]
    public string Height { get; set; } = "60vh";

    [Parameter]
    public bool Animate { get; set; } = true;

    private async Task Draw() {
        // The signature combines the option's length and hash, the column and row counts, locale,
        // money unit and every colour pair, so a change in any of them forces a redraw.
        string signature = $"{Option?.Length}|{Result?.Columns.Count}|{Result?.Rows.Count}|{Option?.GetHashCode()}|{Locale}|{MoneyUnit}"
            + (Colors == null ? "" : "|" + string.Join(";", Colors.Select(c => c.Key + "=" + c.Value)));
        // StateHasChanged at the end of Draw causes another render and so another call here, and
        // this check stops that from looping. It only skips once a draw has succeeded or failed,
        // and only if the same Result instance is still in use.
        if ((_drawn || _error != null) && signature == _lastSignature && ReferenceEquals(Result, _lastResult)) {
            return;
        }
        _lastSignature = signature;
        _lastResult = Result;

        // With no option, no result or no rows, no JavaScript is called, and _drawn and _error
        // keep their previous values.
        if (Option == null || Result == null || Result.Rows.Count == 0) {
            return;  // containeren er der allerede, men blot uden data at tegne
        }

        var module = _module
            ?? (_module = await JS.InvokeAsync<IJSObjectReference>("import",
                Nav.ToAbsoluteUri("_content/SolvaVel/vis/custom.bundle.js").ToString()));
        // A single reference to this component is created lazily and reused, so JavaScript can
        // call Klikket. DisposeAsync releases it.
        _self ??= DotNetObjectReference.Create(this);

        // Enum values are turned into strings so the module receives their names. A missing Family
        // becomes null.
        var data = new {
            Columns = Result.Columns.Select(c => new { c.Name, c.Label, Kind = c.Kind.ToString(), c.Unit, Family = c.Family?.ToString() }),
            Rows = Result.Rows
        };
        // The module returns null on success or an error text on failure.
        string error = await module.InvokeAsync<string>("chart", _element, Option, data,
            _self, Locale, Colors, MoneyUnit, Animate);

        _error = error;
        _drawn = _error == null;
        // This is raised even when the error is null, so the parent can clear an error from an
        // earlier draw.
        await ErrorChanged.InvokeAsync(_error);
        StateHasChanged();
    }

    [JSInvokable]
    public Task Klikket(string column, string value) {
        return OnPointClicked.InvokeAsync((column, value));
    }

    public async Task<byte[]> PictureAsync() {
        string dataUrl = await PictureDataUrlAsync();
        if (dataUrl == null) return null;
        // Only the base64 payload after the first comma of the data URL is decoded. A URL with no
        // comma gives null.
        int comma = dataUrl.IndexOf(',');
        return comma < 0 ? null : Convert.FromBase64String(dataUrl[(comma + 1)..]);
    }

    public async Task<string> PictureDataUrlAsync() {
        // Returns null until the module is loaded and the last draw has succeeded.
        if (_module == null || !_drawn) {
            return null;
        }
        try {
            return await _module.InvokeAsync<string>("picture", _element, "#ffffff");
        } catch (JSDisconnectedException) {
            return null;
        } catch (ObjectDisposedException) {
            return null;
        } catch (JSException) {
            return null;
        }
    }

    /// <summary>
    /// The chart on the element is released before the module itself. Disconnect errors are
    /// ignored, so the fields are reset in every case.
    /// </summary>
    public async ValueTask DisposeAsync() {
        try {
            if (_module != null) {
                await _module.InvokeVoidAsync("dispose", _element);
                await _module.DisposeAsync();
            }
        } catch (JSDisconnectedException) {
        } catch (ObjectDisposedException) {
        }
        _module = null;
        _drawn = false;
        _self?.Dispose();
        _self = null;
    }

    private ElementReference _element;
    private IJSObjectReference _module;
    private DotNetObjectReference<EChart> _self;
    private string _error;
    private bool _drawn;
    private string _lastSignature;
    private TableResult _lastResult;

    [Inject]
    private NavigationManager Nav { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }
}
