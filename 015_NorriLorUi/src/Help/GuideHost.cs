/*
 * Draws the walkthrough box for the active guide run and keeps the page's script side in step with
 * the runner. A GuideState.Changed event refreshes the "Show me" availability, the auto-navigation
 * URL and the page title, then re-renders the box. After each render, OnAfterRenderAsync compares
 * the runner's (phase, step, context) with the last synced tuple. When it differs, it persists the
 * position, spotlights or places the box, and sets up target watching. Script calls back through
 * OnTargetEvent and OnEscape on a shared DotNetObjectReference. "Play all" drives the same runner
 * in a cancellable loop, with dwell times and bounded waits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NorriLor.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace NorriLor.Ui;

/// <summary>
/// Renders the walkthrough box and syncs with the runner, the DOM, and the persisted state.
/// </summary>
public class GuideHost : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Used as both the element id and its class, and passed to the spotlight and placement calls
    /// so script can find the box.
    /// </summary>
    const string BoxId = "norrilor-guide-box";
    
    [Inject] NavigationManager Nav { get; set; }
    [Inject] HelpLibrary Library { get; set; }
    [Inject] IServiceProvider Services { get; set; }
    [Inject] NorriLorJs Js { get; set; }
    [Inject] GuideState Guide { get; set; }

    /// <summary>
    /// Resolved again on every access rather than cached in a field.
    /// </summary>
    HelpStrings Text => Library.Options.ResolveStrings(Services);

    (GuidePhase Phase, int Index, string Ctx) _synced = (GuidePhase.Idle, -1, null);
    /// <summary>
    /// True between GuideOnAsync and GuideOffAsync, so script is switched on once and only switched
    /// off when it was on.
    /// </summary>
    bool _jsOn;
    /// <summary>
    /// Rendered as data-guide-goto; set only while a step waits for its page, and cleared in every
    /// other phase.
    /// </summary>
    string _gotoUrl;
    DotNetObjectReference<GuideHost> _selfRef;
    (string Ctx, int Index) _autoNavigated = (null, -1); // last step whose page we auto-navigated to
    bool _showMeAvailable;       // recomputed on every change
    string _stepRoute;           // the route of the current step's page while navigating
    string _stepPageTitle = "";
    /// <summary>
    /// Makes the saved-walkthrough restore run on the first enabled render only, even if it finds
    /// nothing.
    /// </summary>
    bool _restoreChecked;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered while the guide is disabled or idle; the next OnAfterRenderAsync
        // then turns the script side off.
        if (!Guide.Enabled || !Guide.Runner.Active) return;

        var run = Guide.Runner;
        var step = run.Step;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", BoxId);
        builder.AddAttribute(2, "class", BoxId);
        builder.AddAttribute(3, "data-help-ignore");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-live", "polite");
        // These data-guide-* attributes expose runner state on the box element; Blazor omits an
        // attribute whose value is null, such as the anchor when there is no step.
        builder.AddAttribute(6, "data-guide-phase", (object)run.Phase);
        builder.AddAttribute(7, "data-guide-context", run.CurrentContext);
        builder.AddAttribute(8, "data-guide-page", step?.EffectivePage);
        builder.AddAttribute(9, "data-guide-anchor", step?.Anchor);
        builder.AddAttribute(10, "data-guide-goto", _gotoUrl);

        // header: icon, title, step counter, close
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "norrilor-guide-header");

        builder.OpenComponent<MudIcon>(13);
        builder.AddComponentParameter(14, "Icon",
            "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 3 1 9l4 2.18v6L12 21l7-3.82v-6l2-1.09V17h2V9L12 3zm6.82 6L12 12.72 5.18 9 12 5.28 18.82 9zM17 15.99l-5 2.73-5-2.73v-3.72L12 15l5-2.73v3.72z\"/>");
        builder.AddComponentParameter(15, "Color", Color.Primary);
        builder.AddComponentParameter(16, "Size", Size.Small);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(18);
        builder.AddComponentParameter(19, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(20, "Class", "ml-2 mr-auto");
        // Without a current step, the guide's own title is shown instead.
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddContent(22, step?.Title ?? run.Guide?.Title)));
        builder.CloseComponent();

        if (step != null)
        {
            builder.OpenComponent<MudText>(23);
            builder.AddComponentParameter(24, "Typo", Typo.caption);
            builder.AddComponentParameter(25, "Class", "mud-text-secondary mr-1");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(b =>
                b.AddContent(27, string.Format(Text.GuideCounterFormat, step.Number, run.StepCount))));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudIconButton>(28);
        builder.AddComponentParameter(29, "Size", Size.Small);
        builder.AddComponentParameter(30, "Icon",
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
        // Closing goes through Abort, which stops any running "Play all" before aborting the
        // guide.
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Abort));
        builder.AddComponentParameter(32, "title", Text.GuideAbort);
        builder.CloseComponent();

        builder.CloseElement();

        // body: the caption, or what the walkthrough is waiting for
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "norrilor-guide-body");

        // The body has three variants: waiting for the step's page, waiting for its element, or
        // showing the caption.
        if (run.Phase == GuidePhase.WaitingForPage)
        {
            builder.OpenComponent<MudText>(36);
            builder.AddComponentParameter(37, "Typo", Typo.body2);
            builder.AddComponentParameter(38, "Class", "mb-2");
            // A known route (_stepRoute) means auto-navigation is under way, so the "going to"
            // text is used; without one the "waiting for page" text is shown. Both are filled with
            // the page title computed in UpdateShowMeAsync.
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(b =>
                b.AddContent(40, string.Format(
                    _stepRoute != null ? Text.GuideGoingToPageFormat : Text.GuideWaitingForPageFormat,
                    _stepPageTitle))));
            builder.CloseComponent();

            if (Guide.Message != null)
            {
                builder.OpenComponent<MudText>(41);
                builder.AddComponentParameter(42, "Typo", Typo.caption);
                builder.AddComponentParameter(43, "Color", Color.Error);
                builder.AddComponentParameter(44, "Class", "d-block mb-1");
                builder.AddAttribute(45, "ChildContent", (RenderFragment)(b => b.AddContent(46, Guide.Message)));
                builder.CloseComponent();
            }

            // In authoring mode, the last navigation note is shown as extra detail while the step
            // waits for its page.
            if (Library.Options.Authoring && Guide.LastNavigation != null)
            {
                builder.OpenComponent<MudText>(47);
                builder.AddComponentParameter(48, "Typo", Typo.caption);
                builder.AddComponentParameter(49, "Class", "mud-text-secondary d-block mb-1");
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(b => b.AddContent(51, Guide.LastNavigation)));
                builder.CloseComponent();
            }

            if (step != null && !string.IsNullOrWhiteSpace(step.Markdown))
            {
                builder.OpenComponent<HelpMarkdown>(52);
                builder.AddComponentParameter(53, "Content", step.Markdown);
                builder.CloseComponent();
            }
        }
        else if (run.Phase == GuidePhase.WaitingForAnchor)
        {
            builder.OpenComponent<MudText>(54);
            builder.AddComponentParameter(55, "Typo", Typo.caption);
            builder.AddComponentParameter(56, "Class", "mud-text-secondary d-block mb-1");
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(b => b.AddContent(58, Text.GuideWaitingForElement)));
            builder.CloseComponent();

            if (step != null && !string.IsNullOrWhiteSpace(step.Markdown))
            {
                builder.OpenComponent<HelpMarkdown>(59);
                builder.AddComponentParameter(60, "Content", step.Markdown);
                builder.CloseComponent();
            }
        }
        else if (step != null)
        {
            builder.OpenComponent<HelpMarkdown>(61);
            builder.AddComponentParameter(62, "Content", step.Markdown);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // actions: back, show me, play all, next / done
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "norrilor-guide-actions");

        if (step != null)
        {
            builder.OpenComponent<MudButton>(66);
            builder.AddComponentParameter(67, "Variant", Variant.Text);
            builder.AddComponentParameter(68, "Size", Size.Small);
            // Back is unavailable on the first step and while "Play all" drives the run.
            builder.AddComponentParameter(69, "Disabled", run.IsFirst || Guide.Playing);
            builder.AddComponentParameter(70, "StartIcon",
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
            builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(b => b.AddContent(73, Text.Back)));
            builder.CloseComponent();

            // Availability is computed in UpdateShowMeAsync: only for a shown step that has an
            // action.
            if (_showMeAvailable)
            {
                builder.OpenComponent<MudButton>(74);
                builder.AddComponentParameter(75, "Variant", Variant.Outlined);
                builder.AddComponentParameter(76, "Color", Color.Primary);
                builder.AddComponentParameter(77, "Size", Size.Small);
                builder.AddComponentParameter(78, "Disabled", Guide.Playing);
                builder.AddComponentParameter(79, "StartIcon",
                    "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M18.19,12.44l-3.24-1.62c1.29-1,2.12-2.56,2.12-4.32c0-3.03-2.47-5.5-5.5-5.5s-5.5,2.47-5.5,5.5c0,2.13,1.22,3.98,3,4.89 v3.26c-2.15-0.46-2.02-0.44-2.26-0.44c-0.53,0-1.03,0.21-1.41,0.59L4,16.22l5.09,5.09C9.52,21.75,10.12,22,10.74,22h6.3 c0.98,0,1.81-0.7,1.97-1.67l0.8-4.71C20.03,14.32,19.38,13.04,18.19,12.44z M17.84,15.29L17.04,20h-6.3 c-0.09,0-0.17-0.04-0.24-0.1l-3.68-3.68l4.25,0.89V6.5c0-0.28,0.22-0.5,0.5-0.5c0.28,0,0.5,0.22,0.5,0.5v6h1.76l3.46,1.73 C17.69,14.43,17.91,14.86,17.84,15.29z M8.07,6.5c0-1.93,1.57-3.5,3.5-3.5s3.5,1.57,3.5,3.5c0,0.95-0.38,1.81-1,2.44V6.5 c0-1.38-1.12-2.5-2.5-2.5c-1.38,0-2.5,1.12-2.5,2.5v2.44C8.45,8.31,8.07,7.45,8.07,6.5z\"/></g></g>");
                builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMeAsync));
                builder.AddAttribute(81, "ChildContent", (RenderFragment)(b => b.AddContent(82, Text.GuideShowMe)));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudButton>(83);
            builder.AddComponentParameter(84, "Variant", Variant.Text);
            builder.AddComponentParameter(85, "Size", Size.Small);
            // One button both starts and stops "Play all"; its color, icon and label switch on
            // Guide.Playing.
            builder.AddComponentParameter(86, "Color", Guide.Playing ? Color.Warning : Color.Default);
            builder.AddComponentParameter(87, "StartIcon", Guide.Playing
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 6h12v12H6z\"/>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>");
            builder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePlayAll));
            builder.AddAttribute(89, "ChildContent", (RenderFragment)(b =>
                b.AddContent(90, Guide.Playing ? Text.GuideAbort : Text.GuidePlayAll)));
            builder.CloseComponent();

            // This empty span takes up the free space and pushes the Next/Done button to the end
            // of the row.
            builder.AddMarkupContent(91, "<span class=\"mr-auto\"></span>");

            builder.OpenComponent<MudButton>(92);
            builder.AddComponentParameter(93, "Variant", Variant.Filled);
            builder.AddComponentParameter(94, "Color", Color.Primary);
            builder.AddComponentParameter(95, "Size", Size.Small);
            // A MustClick step can't be advanced by the button; the user must click the target,
            // which reaches the runner through OnTargetEvent.
            builder.AddComponentParameter(96, "Disabled", Guide.Playing || step.MustClick);
            // On the last step the button shows a check and the "done" label, but it still calls
            // Next.
            builder.AddComponentParameter(97, "EndIcon", run.IsLast
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>");
            builder.AddComponentParameter(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Next));
            builder.AddAttribute(99, "ChildContent", (RenderFragment)(b =>
                b.AddContent(100, run.IsLast ? Text.GuideDone : Text.GuideNext)));
            builder.CloseComponent();
        }

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Text.GuideDisclaimer))
        {
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "norrilor-guide-disclaimer");
            builder.AddContent(103, Text.GuideDisclaimer);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Removed again in DisposeAsync so the state object stops calling a disposed component.
    /// </summary>
    protected override void OnInitialized()
        => Guide.Changed += OnGuideChanged;

    void OnGuideChanged()
        => InvokeAsync(async () => { try { await UpdateShowMeAsync(); } catch { } StateHasChanged(); });

    async Task UpdateShowMeAsync()
    {
        var run = Guide.Runner;
        var step = run.Step;
        // Reset on every change so a route from an earlier step can't keep the "going to" text
        // alive.
        _stepRoute = null;
        if (step == null) { _showMeAvailable = false; return; }

        if (run.Phase == GuidePhase.WaitingForPage)
        {
            // the route of the page this step lives on, and the page title from the help tree
            _stepRoute = await Guide.RouteForStepAsync(step);
            var tree = await Library.GetTreeAsync();
            // Falls back from the help tree's title for the page, to the page id itself, to an
            // empty string.
            _stepPageTitle = tree?.FindContext(step.EffectivePage ?? "")?.Title ?? step.EffectivePage ?? "";

            // newly entered a step that needs navigation (not while a start navigation is still pending)
            var where = (run.Guide?.Context, run.StepIndex);
            // Each (context, step index) gets one auto-navigation. For example, entering step 3 of
            // context "orders" records ("orders", 3), and later Changed events for that same step
            // leave _gotoUrl alone. Nothing happens while a start navigation is pending.
            if (_stepRoute != null && !Guide.StartNavigationPending && _autoNavigated != where)
            {
                _autoNavigated = where;
                // fresh url every go-to
                _gotoUrl = Nav.ToAbsoluteUri(_stepRoute).ToString() + "#" + System.Guid.NewGuid().ToString("N")[..6];
            }
            _showMeAvailable = false;
            return;
        }
        // Leaving the waiting-for-page phase clears the go-to and resets the marker, so coming
        // back to the same step navigates again.
        _gotoUrl = null;
        _autoNavigated = (null, -1);
        _showMeAvailable = run.Phase == GuidePhase.ShowingStep && step.Action != GuideAction.None;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!Guide.Enabled) return;

        // restore a saved walkthrough once per session, after a brief delay so the app is up
        if (!_restoreChecked)
        {
            _restoreChecked = true;
            // Restore is attempted only when no walkthrough is running and script returns a saved
            // position.
            if (!Guide.Runner.Active && await Js.GuideRestoreAsync() is { } saved)
            {
                await Task.Delay(1500);
                // A saved position that can't be resumed is cleared from storage. Either way this
                // render returns without syncing, and a later render does that.
                if (!await Guide.ResumeAsync(saved.Context, saved.Step))
                    await Js.GuidePersistAsync(null, 0);
                return;
            }
        }

        var run = Guide.Runner;
        var current = (run.Phase, run.StepIndex, run.Guide?.Context);
        // Stops here when the tuple is unchanged, so spotlight, placement and watch calls happen
        // once per step or phase change, not on every render.
        if (current == _synced) return;   // DOM already in sync
        _synced = current;

        if (!run.Active)
        {
            // With no active run, script is switched off and the persisted position is cleared, so
            // a reload won't restore a finished or aborted guide.
            if (_jsOn) { await Js.GuideOffAsync(); _jsOn = false; }
            await Js.GuidePersistAsync(null, 0);
            return;
        }

        // Stores the context and step index; this is what the restore path on first render reads
        // back.
        await Js.GuidePersistAsync(run.Guide?.Context, run.StepIndex);

        if (!_jsOn)
        {
            // Created once and reused for every later on/watch call; it is disposed in
            // DisposeAsync.
            _selfRef ??= DotNetObjectReference.Create(this);
            await Js.GuideOnAsync(_selfRef);
            _jsOn = true;
        }
        // Any watch from the previous step is removed before a new one may be set up below.
        await Js.GuideUnwatchAsync();

        var step = run.Step;
        if (run.Phase == GuidePhase.ShowingStep && step != null && !step.IsPlain)
        {
            // When the spotlight can't be placed, the box is only positioned, with Center mapped
            // to "center".
            if (!await Js.GuideSpotlightAsync(step.Anchor, step.Field, BoxId,
                    GuideDocument.PlacementName(step.Placement), step.Mask, step.MustClick))
                await Js.GuidePlaceBoxAsync(BoxId,
                    step.Placement == GuidePlacement.Center ? "center" : GuideDocument.PlacementName(step.Placement));

            // Click and value waits report back through OnTargetEvent, using this same object
            // reference.
            if (step.Wait is GuideWait.Click or GuideWait.Value)
                await Js.GuideWatchAsync(step.Anchor,
                    step.Wait == GuideWait.Click ? "click" : "value", _selfRef);
        }
        else
        {
            // Plain cards and waiting phases get no spotlight; the box goes to the step's
            // placement, or to the center when there is no step or the placement is Center.
            await Js.GuideSpotlightOffAsync();
            var placement = step != null && step.Placement != GuidePlacement.Center
                ? GuideDocument.PlacementName(step.Placement) : "center";
            await Js.GuidePlaceBoxAsync(BoxId, placement);
        }
    }

    /// <summary>The target element reported completion or changed a value. Invoked from JS.
    /// The anchor travels with the event, since a fast user can beat the runner's watch setup.</summary>
    [JSInvokable]
    public Task OnTargetEvent(string kind, string anchor, string value)
        => InvokeAsync(() =>
        {
            // Any kind other than "click" is treated as a value change.
            if (kind == "click") Guide.Runner.OnTargetClicked(anchor);
            else Guide.Runner.OnTargetValueChanged(anchor, value);
        });

    [JSInvokable]
    public Task OnEscape() => InvokeAsync(Abort);

    void Next() => Guide.Next();
    void Back() => Guide.Back();
    /// <summary>
    /// Play all is stopped first, so its loop doesn't keep acting on a run that is being aborted.
    /// </summary>
    void Abort() { StopPlayAll(); Guide.Abort(); }
    void Finish() { StopPlayAll(); Guide.Finish(); }

    async Task ShowMeAsync() => await PerformStepAsync();

    /// <summary>Performs the current step's action — "Show me", or each step of Play all. False when
    /// there's nothing to do here (a plain card, a step that isn't waiting, the element is missing).</summary>
    async Task<bool> PerformStepAsync()
    {
        var run = Guide.Runner;
        var step = run.Step;
        if (step == null) return false;

        // While the step's page isn't open, performing the step means navigating to that page.
        if (run.Phase == GuidePhase.WaitingForPage)
            return await Guide.NavigateToStepPageAsync();

        if (run.Phase != GuidePhase.ShowingStep || step.IsPlain) return false;
        // Click actions click the target; Type and Select set its value (an empty string when none
        // is given); any other action reports false.
        return step.Action switch
        {
            GuideAction.Click => await Js.GuideClickAsync(step.Anchor, step.Field),
            GuideAction.Type or GuideAction.Select => await Js.GuideSetValueAsync(step.Anchor, step.Field, step.Value ?? ""),
            _ => false,
        };
    }

    // ----- "Play all" -----

    System.Threading.CancellationTokenSource _playAll;

    void TogglePlayAll()
    {
        if (Guide.Playing) StopPlayAll();
        else _ = PlayAllAsync();
    }

    void StopPlayAll()
    {
        // Cancelling wakes the loop's pending delay, which then ends through the
        // OperationCanceledException catch.
        _playAll?.Cancel();
        _playAll = null;
        Guide.SetPlaying(false);
    }

    async Task PlayAllAsync()
    {
        // Each loop owns its own source; the finally block clears the field only if it still holds
        // this one, so it never drops a newer run's source.
        var cts = new System.Threading.CancellationTokenSource();
        _playAll = cts;
        Guide.SetPlaying(true);
        try
        {
            var run = Guide.Runner;
            while (run.Active && !cts.IsCancellationRequested)
            {
                var index = run.StepIndex;
                var phase = run.Phase;
                var step = run.Step;
                // A runner with no current step ends the loop.
                if (step == null) break;

                // dwell so a human can follow along
                await Task.Delay(phase == GuidePhase.ShowingStep ? ReadingTimeMs(step) : 800, cts.Token);

                // the step may have moved on while we were dwelling (the walkthrough's own advance)
                if (run.StepIndex != index || run.Phase != phase) continue;

                if (phase == GuidePhase.WaitingForAnchor)
                {
                    // waiting for the element — wait a bounded time for it
                    if (!await WaitForAsync(() => run.Phase != GuidePhase.WaitingForAnchor || run.StepIndex != index,
                            4000, cts.Token)) break;
                    continue;
                }

                var performed = await PerformStepAsync();
                if (phase == GuidePhase.WaitingForPage)
                {
                    if (!performed) break;   // can't navigate — stop the demo
                    // wait for the target page or give up
                    if (!await WaitForAsync(() => run.Phase == GuidePhase.ShowingStep || run.StepIndex != index,
                            6000, cts.Token)) break;
                    continue;
                }

                // For steps that advance on their own after the action, the loop waits up to 5
                // seconds for the index to change or the run to end. A failed action stops the
                // demo.
                if (step.AutoAdvances)
                {
                    if (!performed) break;
                    if (!await WaitForAsync(() => run.StepIndex != index || !run.Active, 5000, cts.Token)) break;
                }
                else
                {
                    // Other steps are advanced by the loop itself, after a 1.5 s pause when an
                    // action was performed.
                    if (performed) await Task.Delay(1500, cts.Token);   // let the user's eye follow the action
                    run.Next();
                }
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            if (_playAll == cts) _playAll = null;
            Guide.SetPlaying(false);
        }
    }

    /// <summary>Reading time for a caption: short steps stay brisk, long ones get room to be read.</summary>
    static int ReadingTimeMs(GuideStep step)
    {
        // A null separator array splits on whitespace, so this counts whitespace-separated words
        // of the markdown.
        var words = (step.Markdown ?? "").Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries).Length;
        // 10 words gives 1500 + 2500 = 4000 ms; 2 words gives 2000, raised to 2500; 40 words gives
        // 11500, capped at 10000.
        return Math.Clamp(1500 + words * 250, 2500, 10000);   // ~250 ms per word of markdown
    }

    static async Task<bool> WaitForAsync(Func<bool> condition, int timeoutMs, System.Threading.CancellationToken ct)
    {
        // TickCount64 counts milliseconds and doesn't wrap. The condition is checked before the
        // deadline, so a condition that is already true returns immediately, and cancellation
        // surfaces as an exception from Task.Delay.
        var deadline = Environment.TickCount64 + timeoutMs;
        while (!condition())
        {
            if (Environment.TickCount64 > deadline) return false;
            await Task.Delay(100, ct);
        }
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribes first so no Changed event re-renders the component during teardown, then
        // stops the loop and switches script off.
        Guide.Changed -= OnGuideChanged;
        StopPlayAll();
        if (_jsOn) await Js.GuideOffAsync();
        _selfRef?.Dispose();
    }
}
