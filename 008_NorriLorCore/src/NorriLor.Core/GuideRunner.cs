namespace NorriLor.Core;

/// <summary>
/// The state machine a guided Help Guide is walked by — forward, back and
/// closing of the bubble included.
/// <para>
/// Every rule below (a missing anchor holds the step, a step may wait for a page,
/// a bare page switch is not the user doing what a step asked) can be verified
/// with plain asserts, without a UI thread. The overlay only turns its state into
/// a bubble and presses its buttons.
/// </para>
/// <para>
/// It never waits. Every transition is one of: a command from the overlay
/// (<see cref="Next"/>, <see cref="Back"/>, <see cref="Abort"/>), an App event
/// (<see cref="OnContextChanged"/>, <see cref="OnAnchorsChanged"/>), or the
/// overlay rendering the current step (<see cref="RevealRequested"/>). There is no
/// polling and no timer, so a guide that never reaches its next step just waits
/// there — nothing times out, and nothing gets skipped for the user.
/// </para>
/// </summary>
public sealed class GuideRunner
{
    /// <summary>The guide being walked, or null while idle.</summary>
    public GuideDocument? Guide { get; private set; }

    /// <summary>Index into <see cref="GuideDocument.Steps"/>; the step being shown or awaited.</summary>
    public int StepIndex { get; private set; }

    /// <summary>
    /// Only Start, Jump and Evaluate move the phase out of Idle; Stop puts it back.
    /// </summary>
    public GuidePhase Phase { get; private set; } = GuidePhase.Idle;

    /// <summary>
    /// The context the App is on as far as the guide knows. Seeded at start
    /// and kept current through <see cref="OnContextChanged"/>.
    /// </summary>
    public string CurrentContext { get; private set; } = "";

    public IReadOnlySet<string> RegisteredAnchors { get; private set; } =
        new HashSet<string>();

    public bool Active => Phase != GuidePhase.Idle;

    /// <summary>The step the bubble is about — including one that has not appeared yet.</summary>
    public GuideStep? Step =>
        Guide is { } g && Phase is not (GuidePhase.Idle or GuidePhase.Done)
            ? g.Steps[StepIndex]
            : null;

    /// <summary>
    /// Also true while idle, because Stop resets StepIndex to 0.
    /// </summary>
    public bool IsFirst => StepIndex == 0;
    public bool IsLast => Guide is not null && StepIndex == Guide.Steps.Count - 1;
    public int StepCount => Guide?.Steps.Count ?? 0;

    /// <summary>
    /// True while the current step lives on a page other than <c>CurrentContext</c>
    /// — the step is about that page, not this one.
    /// </summary>
    public bool StepOnOtherPage
    {
        get
        {
            var step = Step;

            // A plain step is never on another page, whatever its page says.
            return step is not null
                   && !step.IsPlain
                   && step.EffectivePage is { } page
                   && page != CurrentContext;
        }
    }

    /// <summary>Raised whenever the bubble should change — phase, step, or anchors.</summary>
    public event Action? Changed;

    /// <summary>Ask the App to reveal/switch to an anchor's place.</summary>
    public event Action<string>? RevealRequested;

    /// <summary>Raised once, as the guide steps out past its last step. Carries the finished guide.</summary>
    public event Action<GuideDocument>? Completed;

    /// <summary>Begin walking <paramref name="guide"/> from <paramref name="startAt"/>.</summary>
    public void Start(
        GuideDocument guide,
        string currentContext,
        IReadOnlySet<string> registeredAnchors,
        int startAt = 0)
    {
        Guide = guide;
        // Math.Max keeps the range valid for a guide with no steps. With 0 steps the upper bound
        // would be -1, and Math.Clamp throws when min > max.
        StepIndex = Math.Clamp(startAt, 0, Math.Max(0, guide.Steps.Count - 1));
        CurrentContext = Normalize(currentContext);
        RegisteredAnchors = registeredAnchors;
        // Reset so the first Evaluate of this guide reveals its anchor.
        _revealedFor = -1;

        if (guide.Steps.Count == 0)
        {
            // Nothing to walk. Still say so, so nothing is left waiting for the guide.
            Completed?.Invoke(guide);
            // Completed fires before Stop here, so handlers still see Guide set. In Advance it
            // fires after Stop.
            Stop();

            return;
        }

        // Must leave Idle before Evaluate, which returns at once while Idle or Done.
        Phase = GuidePhase.WaitingForPage;
        Evaluate();
    }

    /// <summary>
    /// Forward — on the last step this closes the guide.
    /// </summary>
    public void Next()
    {
        if (!Active || Phase == GuidePhase.Done)
        {
            return;
        }

        Advance();
    }

    /// <summary>Back. No-op on the first step.</summary>
    public void Back()
    {
        if (!Active || Phase == GuidePhase.Done || StepIndex == 0)
        {
            return;
        }

        StepIndex--;
        _revealedFor = -1;
        Evaluate();
    }

    /// <summary>Jump to <paramref name="index"/> from the step list.</summary>
    public void Jump(int index)
    {
        if (Guide is null || Phase == GuidePhase.Idle)
        {
            return;
        }

        // Unlike Back, Jump also works in the Done phase. Setting WaitingForPage lets Evaluate run
        // again.
        StepIndex = Math.Clamp(index, 0, Guide.Steps.Count - 1);
        _revealedFor = -1;
        Phase = GuidePhase.WaitingForPage;
        Evaluate();
    }

    /// <summary>Stop without finishing (the × button).</summary>
    public void Abort() => Stop();

    /// <summary>Stop after a successful finish.</summary>
    public void Finish() => Stop();

    /// <summary>
    /// The App's context changed. Advances a step that was waiting for exactly
    /// this page and re-evaluates a step that was not.
    /// </summary>
    public void OnContextChanged(string context)
    {
        // Recorded even while idle or Done, so StepOnOtherPage and later evaluations see the
        // latest page.
        CurrentContext = Normalize(context);

        if (!Active || Phase == GuidePhase.Done)
        {
            return;
        }

        var step = Guide!.Steps[StepIndex];

        // A page wait advances in any phase, even before the step was shown. WaitPage is compared
        // with the trimmed, lowercased context, so it only matches if it is already in that form.
        if (step.Wait == GuideWait.Page && step.WaitPage == CurrentContext)
        {
            Advance();

            return;
        }

        Evaluate();
    }

    /// <summary>An anchor registered or unregistered. Re-evaluates the current step.</summary>
    public void OnAnchorsChanged(IReadOnlySet<string> registeredAnchors)
    {
        RegisteredAnchors = registeredAnchors;

        if (!Active || Phase == GuidePhase.Done)
        {
            return;
        }

        Evaluate();
    }

    /// <summary>
    /// The anchor of the shown step was clicked. Advances a step waiting for that click.
    /// </summary>
    public void OnTargetClicked(string anchor)
    {
        // Clicks and value changes count only while the step is shown. They are ignored while it
        // waits for its page or anchor.
        if (Phase != GuidePhase.ShowingStep)
        {
            return;
        }

        var step = Guide!.Steps[StepIndex];

        // Only the incoming anchor is normalised; step.Anchor is compared as stored.
        if (step.Wait == GuideWait.Click && step.Anchor == Normalize(anchor))
        {
            Advance();
        }
    }

    /// <summary>
    /// The anchor of the shown step had its value change. Advances a step waiting for a value.
    /// </summary>
    public void OnTargetValueChanged(string anchor, string value)
    {
        if (Phase != GuidePhase.ShowingStep)
        {
            return;
        }

        var step = Guide!.Steps[StepIndex];

        if (step.Wait == GuideWait.Value && step.Anchor == Normalize(anchor))
        {
            Advance();
        }
    }

    private void Advance()
    {
        if (Guide is null)
        {
            return;
        }

        StepIndex++;
        // Cleared so the next step reveals its anchor once.
        _revealedFor = -1;

        if (StepIndex >= Guide.Steps.Count)
        {
            // Captured before Stop clears Guide. Completed is raised after Stop, so a handler that
            // starts another guide is not undone by it.
            var finished = Guide;

            Stop();

            Completed?.Invoke(finished);

            return;
        }

        Evaluate();
    }

    /// <summary>
    /// Work out the current step's phase and reveal its anchor, at most once per step.
    /// A missing anchor holds the step rather than failing (<see cref="GuidePhase.WaitingForAnchor"/>).
    /// </summary>
    private void Evaluate()
    {
        if (Guide is null || Phase is GuidePhase.Idle or GuidePhase.Done)
        {
            return;
        }

        var step = Guide.Steps[StepIndex];

        GuidePhase phase;

        // A plain step skips both the page and the anchor checks.
        if (step.IsPlain)
        {
            // Nowhere to walk the App to: show the step where it stands.
            phase = GuidePhase.ShowingStep;
        }
        else if (step.EffectivePage is { } targetPage && targetPage != CurrentContext)
        {
            phase = GuidePhase.WaitingForPage;
        }
        else if (!RegisteredAnchors.Contains(step.Anchor))
        {
            phase = GuidePhase.WaitingForAnchor;
        }
        else
        {
            phase = GuidePhase.ShowingStep;
        }

        // The reveal also fires while the anchor is missing, so the App can bring it into view. It
        // never fires while waiting for another page.
        if (!step.IsPlain
            && phase is GuidePhase.WaitingForAnchor or GuidePhase.ShowingStep
            && _revealedFor != StepIndex)
        {
            // Once per step — firing on every re-evaluation
            // would scroll the App back on a step the user is already working.
            _revealedFor = StepIndex;

            RevealRequested?.Invoke(step.Anchor);
        }

        // Phase is assigned after RevealRequested. A re-entrant Evaluate run by a handler is
        // overwritten by this result.
        Phase = phase;

        Changed?.Invoke();
    }

    private void Stop()
    {
        Guide = null;
        StepIndex = 0;
        Phase = GuidePhase.Idle;
        _revealedFor = -1;

        Changed?.Invoke();
    }

    private static string Normalize(string value) => value.Trim().ToLowerInvariant();

    private int _revealedFor = -1;
}
