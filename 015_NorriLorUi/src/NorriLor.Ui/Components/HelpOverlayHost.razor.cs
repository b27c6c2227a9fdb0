/*
 * Draws numbered help badges over the anchors registered on the current page. Changes to help
 * state, to the registry and to the location each queue a delayed refresh. A refresh first scrolls
 * to and highlights any pending anchor. If the overlay is hidden, it then clears the badges and
 * stops viewport observation. Otherwise it starts observation, measures the anchors through JS and
 * numbers them in reading order. Clicking a badge opens the matching topic, the page's document or
 * the table of contents.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorriLor.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace NorriLor.Ui;

public partial class HelpOverlayHost : IAsyncDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private NorriLorJs Js { get; set; } = default!;
    [Inject] private HelpLibrary Library { get; set; } = default!;
    [Inject] private HelpAnchorRegistry Registry { get; set; } = default!;
    [Inject] private HelpState State { get; set; } = default!;

    /// <summary>
    /// Pairs an anchor with its measured rectangle and its 1-based reading-order number.
    /// </summary>
    private sealed record Badge(HelpAnchorInfo Anchor, AnchorRect Rect, int Number);

    private List<Badge> _badges = new();
    private DotNetObjectReference<HelpOverlayHost>? _selfRef;
    private bool _observing;
    /// <summary>
    /// This is an int rather than a bool so that Interlocked.Exchange can set and clear it
    /// atomically.
    /// </summary>
    private int _refreshQueued;

    protected override void OnInitialized()
    {
        State.Changed += QueueRefresh;
        Registry.Changed += QueueRefresh;
        Nav.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => QueueRefresh();

    private void QueueRefresh()
    {
        // Coalesce bursts (route render + anchor races) into one delayed pass.
        if (Interlocked.Exchange(ref _refreshQueued, 1) == 1)
        {
            return;
        }

        // The flag clears after the 60 ms wait. Triggers during that wait are dropped, while
        // triggers during the refreshes queue another pass.
        _ = InvokeAsync(async () =>
        {
            await Task.Delay(60);
            Interlocked.Exchange(ref _refreshQueued, 0);
            await RefreshAsync();
            // Late-mounting layouts can emit anchors after the first measurement.
            await Task.Delay(440);
            await RefreshAsync();
        });
    }

    [JSInvokable]
    public Task OnViewportChanged() => InvokeAsync(RefreshAsync);

    private async Task RefreshAsync()
    {
        var registered = Registry.Current;

        // A pending highlight is consumed only once its id is among the currently registered
        // anchors. Otherwise it stays pending for a later refresh.
        var pending = State.TakePendingHighlight(id => registered.Any(a => a.Id == id));
        if (pending is not null)
        {
            await Js.ScrollToAsync(pending);
            await Js.HighlightAsync(pending);
        }

        if (!State.OverlayVisible)
        {
            await StopObservingAsync();
            if (_badges.Count > 0)
            {
                _badges = new();
                StateHasChanged();
            }

            return;
        }

        await StartObservingAsync();
        var anchors = Registry.Current;
        // Anchors for which JS returns no rectangle get no badge.
        var rects = (await Js.MeasureAsync(anchors.Select(a => a.Id)))
            .ToDictionary(r => r.Id);

        // Example: rectangles at (5,20), (200,20) and (10,50) are numbered 1, 2 and 3, because Y
        // is compared first and X only breaks ties.
        _badges = anchors
            .Where(a => rects.ContainsKey(a.Id))
            .Select(a => (Anchor: a, Rect: rects[a.Id]))
            .OrderBy(b => b.Rect.Y)
            .ThenBy(b => b.Rect.X)
            .Select((b, i) => new Badge(b.Anchor, b.Rect, i + 1))
            .ToList();
        StateHasChanged();
    }

    private async Task BadgeClickAsync(Badge badge, MouseEventArgs args)
    {
        var ctx = CurrentContext();

        // A Ctrl+Alt click opens the configured edit page instead of the help content.
        if (args.CtrlKey && args.AltKey && Library.Options.EditPageUrl is not null)
        {
            await Js.OpenUrlAsync(Library.Options.EditPageUrl(ctx, badge.Anchor.Id));
            return;
        }

        var topic = await Library.FindTopicForUiAnchorAsync(badge.Anchor.Id, ctx);
        if (topic is not null)
        {
            State.OpenTopic(topic.TopicId);
            await Js.HighlightAsync(badge.Anchor.Id);
        }
        else if (await Library.GetDocumentAsync(ctx) is not null)
        {
            State.OpenDocument(ctx);
        }
        else
        {
            State.OpenToc();
        }
    }

    /// <summary>Current page's document context, for Library lookups.</summary>
    private string CurrentContext()
    {
        // The query and fragment are cut off, so "docs/page?x=1#top" resolves as "docs/page".
        var relative = Nav.ToBaseRelativePath(Nav.Uri);
        var cut = relative.IndexOfAny(new[] { '?', '#' });
        if (cut >= 0)
        {
            relative = relative[..cut];
        }

        return Library.Options.ResolveContext(relative);
    }

    /// <summary>
    /// The badge sits 12px up and left of the anchor, clamped to at least 2px. For example, X=5.5
    /// gives left:2px and X=100.257 gives left:88.26px. The invariant culture keeps the decimal
    /// point.
    /// </summary>
    private static string BadgeStyle(AnchorRect rect) =>
        System.FormattableString.Invariant($"left:{System.Math.Max(rect.X - 12, 2):0.##}px; top:{System.Math.Max(rect.Y - 12, 2):0.##}px;");

    private async Task StartObservingAsync()
    {
        if (_observing)
        {
            return;
        }

        // One reference is created and reused across observe cycles, and it is disposed only in
        // DisposeAsync.
        _selfRef ??= DotNetObjectReference.Create(this);
        await Js.ObserveAsync(_selfRef);
        _observing = true;
    }

    private async Task StopObservingAsync()
    {
        if (!_observing)
        {
            return;
        }

        await Js.UnobserveAsync();
        _observing = false;
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first means no further refreshes are queued once disposal starts.
        State.Changed -= QueueRefresh;
        Registry.Changed -= QueueRefresh;
        Nav.LocationChanged -= OnLocationChanged;
        await StopObservingAsync();
        _selfRef?.Dispose();
    }
}
