using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using NorriLor.Core;

namespace NorriLor.Ui;

/// <summary>
/// Drives the <see cref="GuideRunner"/> for one circuit: feeds it the page the user is on and
/// the anchors that are rendered, takes the user to a step's page, checks what a guide
/// <c>requires</c> through <see cref="IGuideHost"/>, and records finished guides in
/// <see cref="IGuideProgressStore"/>. GuideHost renders it; HelpPanel and GuideEditor start it.
/// </summary>
public sealed class GuideState : IDisposable
{
    private readonly HelpLibrary _library;
    private readonly HelpAnchorRegistry _registry;
    private readonly HelpState _help;
    private readonly NavigationManager _nav;
    private readonly HelpStrings _text;
    private readonly IGuideHost? _host;
    private readonly IGuideProgressStore? _progress;

    public GuideState(HelpLibrary library, HelpAnchorRegistry registry, HelpState help,
        NavigationManager nav, HelpStrings text, IServiceProvider services)
    {
        _library = library;
        _registry = registry;
        _help = help;
        _nav = nav;
        _text = text;
        _host = services.GetService<IGuideHost>();
        _progress = services.GetService<IGuideProgressStore>();

        Runner.Changed += OnRunnerChanged;
        Runner.RevealRequested += OnRevealRequested;
        Runner.Completed += OnCompleted;
        _registry.Changed += OnAnchorsChanged;
        _nav.LocationChanged += OnLocationChanged;
    }

    public GuideRunner Runner { get; } = new();

    /// <summary>Guides are switched on in the options.</summary>
    public bool Enabled => _library.Options.Guides;

    /// <summary>"Play all" is running.</summary>
    public bool Playing { get; private set; }

    /// <summary>Why the last start did not happen or the last navigation failed; null when fine.</summary>
    public string? Message { get; private set; }

    /// <summary>The last navigation to a step's page (shown to authors).</summary>
    public string? LastNavigation { get; private set; }

    /// <summary>The guide being authored in GuideEditor, kept across its openings.</summary>
    public GuideDraft? Draft { get; set; }

    /// <summary>True from a start that navigates to the guide's page until that page is reached.</summary>
    public bool StartNavigationPending { get; private set; }

    public event Action? Changed;

    public void SetPlaying(bool playing)
    {
        if (Playing == playing) return;
        Playing = playing;
        Changed?.Invoke();
    }

    /// <summary>
    /// Starts a guide at <paramref name="startAt"/> once what it requires is there (an open
    /// project, or a new one from the host). False, with <see cref="Message"/> set, otherwise.
    /// </summary>
    public async Task<bool> StartAsync(GuideDocument guide, int startAt = 0)
    {
        Message = null;
        switch (guide.Requires)
        {
            case GuideRequirement.Project when _host is null:
            case GuideRequirement.NewProject when _host is null:
                return Refuse(_text.GuideNeedsHost);
            case GuideRequirement.Project when !_host.HasProject:
                return Refuse(_text.GuideNeedsProject);
            case GuideRequirement.NewProject:
                var prepared = guide.Project is null
                    ? await _host.PrepareNewProjectAsync()
                    : await _host.PrepareNewProjectAsync(guide.Project);
                if (!prepared) return Refuse(_text.GuideNewProjectCancelled);
                break;
        }

        // Pending before the runner's first Changed, so GuideHost leaves this navigation to us.
        StartNavigationPending = true;
        Runner.Start(guide, CurrentContext(), AnchorSet(), startAt);
        if (Runner.Phase != GuidePhase.WaitingForPage || !await NavigateToStepPageAsync())
            StartNavigationPending = false;

        Changed?.Invoke();
        return true;
    }

    /// <summary>Picks up a guide saved in the browser session (after a full reload).</summary>
    public async Task<bool> ResumeAsync(string context, int step)
    {
        var guide = await _library.GetGuideAsync(context);
        if (guide is null || guide.Steps.Count == 0 || step < 0 || step >= guide.Steps.Count) return false;
        if (guide.Requires != GuideRequirement.None && _host is not { HasProject: true }) return false;
        Runner.Start(guide, CurrentContext(), AnchorSet(), step);
        return true;
    }

    /// <summary>The route of the page a step lives on; null for a step that has none.</summary>
    public async Task<string?> RouteForStepAsync(GuideStep step)
    {
        if (step.EffectivePage is not { } page) return null;
        return await _library.ResolveRouteAsync(step.Anchor ?? "", page);
    }

    /// <summary>Takes the user to the current step's page. False when there is nowhere to go.</summary>
    public async Task<bool> NavigateToStepPageAsync()
    {
        var step = Runner.Step;
        if (step is null || Runner.Phase != GuidePhase.WaitingForPage) return false;
        var route = await RouteForStepAsync(step);
        if (route is null)
        {
            LastNavigation = $"{step.EffectivePage}: ingen rute";
            Changed?.Invoke();
            return false;
        }

        LastNavigation = $"{step.EffectivePage} → /{route.TrimStart('/')}";
        _nav.NavigateTo(route.TrimStart('/'));
        Changed?.Invoke();
        return true;
    }

    public void Next() => Runner.Next();
    public void Back() => Runner.Back();
    public void Abort() { StartNavigationPending = false; Runner.Abort(); }
    public void Finish() { StartNavigationPending = false; Runner.Finish(); }

    private bool Refuse(string message)
    {
        Message = message;
        Changed?.Invoke();
        return false;
    }

    private string CurrentContext() => ContextOf(_nav.Uri);

    private string ContextOf(string uri)
    {
        var relative = _nav.ToBaseRelativePath(uri);
        var cut = relative.IndexOfAny(['?', '#']);
        return _library.Options.ResolveContext(cut >= 0 ? relative[..cut] : relative);
    }

    private HashSet<string> AnchorSet() => _registry.Current.Select(a => a.Id).ToHashSet();

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        StartNavigationPending = false;
        Runner.OnContextChanged(ContextOf(e.Location));
    }

    private void OnAnchorsChanged() => Runner.OnAnchorsChanged(AnchorSet());

    private void OnRevealRequested(string anchor) => _help.RequestHighlight(anchor);

    private void OnCompleted(GuideDocument guide)
    {
        StartNavigationPending = false;
        _progress?.MarkCompletedAsync(guide.Context);
    }

    private void OnRunnerChanged() => Changed?.Invoke();

    public void Dispose()
    {
        _registry.Changed -= OnAnchorsChanged;
        _nav.LocationChanged -= OnLocationChanged;
    }
}
