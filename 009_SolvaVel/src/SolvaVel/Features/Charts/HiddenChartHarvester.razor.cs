/*
 * Renders one chart per request in an off-screen container and collects each painted chart as a
 * picture, passing a key-to-picture map to Harvested. OnParametersSet builds a fresh completion
 * source for every request key when the key list changes, and the chart's ErrorChanged callback
 * resolves that source through OnDrawn. After the next render, OnAfterRenderAsync waits for all
 * sources or 8 seconds, whichever comes first. It then asks each successfully drawn chart for its
 * picture and sends the whole map, using null for any chart that did not draw.
 */
using SolvaVel.Services;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace LcComponents;

/// <summary>
///     Off-screen harvester. Renders one <see cref="EChart" /> per
///     <see cref="ChartHarvestRequest" />, lets each paint onto its own hidden canvas, then — once every chart reports
///     <c>OnDrawn</c> (or an 8 s safety timeout elapses, so a slow layout can never hang the handoff) —
///     fires <see cref="Harvested" /> with the key→PNG-data-URL map.
/// </summary>
public class HiddenChartHarvester : ComponentBase
{
    /// <summary>
    /// Chart instances captured by reference, keyed by request key; entries for keys no longer
    /// requested are removed in OnParametersSet.
    /// </summary>
    private readonly Dictionary<string, EChart> _charts = [];
    /// <summary>
    /// One completion source per request key, replaced with a new dictionary whenever the key list
    /// changes, so reports from an earlier set cannot resolve the new one.
    /// </summary>
    private Dictionary<string, TaskCompletionSource<bool>> _pending = [];
    /// <summary>
    /// Request keys joined with "|", for example keys "a" and "b" give "a|b"; only a change in keys
    /// or their order restarts harvesting.
    /// </summary>
    private string _signature;
    /// <summary>
    /// Set before the wait starts, so re-renders during the wait do not begin a second harvest for
    /// the same key list.
    /// </summary>
    private bool _harvested;

    [Inject] private ViewCatalogService catalog { get; set; }

    [Parameter] public IReadOnlyList<ChartHarvestRequest> Requests { get; set; }

    [Parameter] public EventCallback<IReadOnlyDictionary<string, string>> Harvested { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null or empty requests render nothing, and OnAfterRenderAsync then skips harvesting.
        if (Requests is not { Count: > 0 }) return;

        builder.OpenElement(0, "div");
        // Placed far off-screen rather than hidden, so each chart still lays out at its real size.
        builder.AddAttribute(1, "style", "position:fixed; left:-10000px; top:0;");
        builder.AddAttribute(2, "aria-hidden", "true");
        foreach (var request in Requests)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "width:" + request.WidthPx + "px; height:" + request.HeightPx + "px;");
            // Keying each wrapper by request key keeps each chart instance tied to its request
            // across re-renders.
            builder.SetKey(request.Key);
            builder.OpenComponent<EChart>(5);
            builder.AddComponentParameter(6, "Option", request.Option);
            builder.AddComponentParameter(7, "Result", request.Table);
            builder.AddComponentParameter(8, "Colors", request.Colors);
            builder.AddComponentParameter(9, "Locale", request.Locale);
            builder.AddComponentParameter(10, "MoneyUnit", catalog.MoneyUnit);
            builder.AddComponentParameter(11, "Animate", false);
            builder.AddComponentParameter(12, "Height", $"{request.HeightPx}px");
            // Any ErrorChanged report counts as the chart finishing; a null error marks it as
            // drawn.
            builder.AddComponentParameter(13, "ErrorChanged",
                EventCallback.Factory.Create<string>(this, (string error) => OnDrawn(request.Key, error)));
            builder.AddComponentReferenceCapture(14, value => _charts[request.Key] = (EChart)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        string signature =
            Requests == null ? null : string.Join("|", Requests.Select(r => r.Key));
        if (signature == _signature) return;
        _signature = signature;
        _harvested = false;
        foreach (var key in _charts.Keys.Where(k => Requests?.Any(r => r.Key == k) != true).ToList())
            _charts.Remove(key);
        _pending = [];
        if (Requests == null) return;
        foreach (var request in Requests)
        {
            // Continuations run asynchronously, so resolving a source inside OnDrawn does not run
            // the harvest inline.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Charts without an option or without data are resolved at once, so they can never stall harvest.
            if (string.IsNullOrEmpty(request.Option) || request.Table == null ||
                request.Table.Rows.Count == 0)
                tcs.TrySetResult(false);
            // Assigning by key means a repeated key keeps only the last source.
            _pending[request.Key] = tcs;
        }
    }

    private void OnDrawn(string key, string error)
    {
        // TrySetResult ignores later reports for the same key, and keys missing from the current
        // set are ignored.
        if (_pending.TryGetValue(key, out var tcs)) tcs.TrySetResult(error == null);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_harvested || Requests is not { Count: > 0 }) return;
        _harvested = true;
        // The signature and dictionary are captured so the result can be matched to the key list
        // that was current when waiting began.
        string signature = _signature;
        var pending = _pending;
        // Safety cap against a pathological layout; a chart that has not painted in time is reported without a picture.
        await Task.WhenAny(Task.WhenAll(pending.Values.Select(tcs => tcs.Task)), Task.Delay(TimeSpan.FromSeconds(8)));
        // The key list changed while waiting, so this result is stale and is dropped; the newer
        // list harvests on its own render.
        if (signature != _signature) return;
        var pictures = new Dictionary<string, string>();
        foreach (var request in Requests)
        {
            // A chart counts as drawn only if its source completed with true; timed-out or
            // data-less charts map to null.
            bool drawn = pending.TryGetValue(request.Key, out var tcs) && tcs.Task is { IsCompletedSuccessfully: true } task && task.Result;
            pictures[request.Key] = drawn && _charts.GetValueOrDefault(request.Key) is { } chart
                ? await chart.PictureDataUrlAsync() : null;
        }
        await Harvested.InvokeAsync(pictures);
    }
}
