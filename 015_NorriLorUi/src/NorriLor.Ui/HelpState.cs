using NorriLor.Core;

namespace NorriLor.Ui;

/// <summary>Which view the help panel shows.</summary>
public enum HelpView { Toc, Document, Topic }

/// <summary>
/// The help panel's view state, one per circuit: whether the drawer is open, what it shows
/// (contents, a document or one topic), whether the overlay numbers the page's help anchors,
/// and the anchor the help wants highlighted. Pages open help through it
/// (<see cref="OpenTopic"/>, <see cref="OpenDocument"/>, <see cref="OpenToc"/>); the panel,
/// the overlay and the pages that switch tabs for an anchor listen to <see cref="Changed"/>
/// and <see cref="HighlightRequested"/>.
/// (Not to be confused with NorriLor.Core's HelpState.cs, which holds only the help enums
/// and the guide-progress contract.)
/// </summary>
public sealed class HelpState
{
    private bool _overlayVisible;

    /// <summary>True while the help drawer is open.</summary>
    public bool PanelOpen { get; private set; }

    /// <summary>What the open panel shows.</summary>
    public HelpView View { get; private set; } = HelpView.Toc;

    /// <summary>The document context shown (document and topic views).</summary>
    public string? Context { get; private set; }

    /// <summary>The topic shown (<c>context#anchor</c>) in the topic view.</summary>
    public string? TopicId { get; private set; }

    /// <summary>The topic the current page last suggested (e.g. for its selected tab).</summary>
    public string? SuggestedTopic { get; private set; }

    /// <summary>The anchor the help asked to highlight and that has not been highlighted yet.</summary>
    public string? PendingHighlight { get; private set; }

    /// <summary>Numbers the page's help anchors (HelpOverlayHost).</summary>
    public bool OverlayVisible
    {
        get => _overlayVisible;
        set
        {
            if (_overlayVisible == value) return;
            _overlayVisible = value;
            Changed?.Invoke();
        }
    }

    /// <summary>Raised whenever the panel's view, the overlay or the pending highlight changes.</summary>
    public event Action? Changed;

    /// <summary>Raised with an anchor id the help wants shown — a page can switch to the tab that holds it.</summary>
    public event Action<string>? HighlightRequested;

    /// <summary>Opens the panel on one topic (<c>context#anchor</c>).</summary>
    public void OpenTopic(string topicId)
    {
        if (!HelpTopicId.TryParse(topicId, out var context, out var anchor))
        {
            OpenDocument(topicId);
            return;
        }

        View = HelpView.Topic;
        Context = context;
        TopicId = HelpTopicId.Make(context, anchor);
        PanelOpen = true;
        Changed?.Invoke();
    }

    /// <summary>Opens the panel on a whole document.</summary>
    public void OpenDocument(string context)
    {
        View = HelpView.Document;
        Context = HelpDocumentParser.NormalizeContext(context);
        TopicId = null;
        PanelOpen = true;
        Changed?.Invoke();
    }

    /// <summary>Opens the panel on its contents.</summary>
    public void OpenToc()
    {
        View = HelpView.Toc;
        TopicId = null;
        PanelOpen = true;
        Changed?.Invoke();
    }

    public void ClosePanel()
    {
        if (!PanelOpen) return;
        PanelOpen = false;
        Changed?.Invoke();
    }

    /// <summary>
    /// The page suggests the topic that fits what the user now looks at. An open panel that
    /// shows a document or topic follows it; otherwise it is kept for "Hjælp til denne side".
    /// </summary>
    public void SuggestTopic(string topicId)
    {
        SuggestedTopic = topicId;
        if (PanelOpen && View != HelpView.Toc)
            OpenTopic(topicId);
        else
            Changed?.Invoke();
    }

    /// <summary>Asks for an anchor to be scrolled to and ringed, as soon as it is on the page.</summary>
    public void RequestHighlight(string anchor)
    {
        PendingHighlight = anchor.Trim().ToLowerInvariant();
        HighlightRequested?.Invoke(PendingHighlight);
        Changed?.Invoke();
    }

    /// <summary>Hands over the pending highlight once its anchor is registered; null until then.</summary>
    public string? TakePendingHighlight(Func<string, bool> isRegistered)
    {
        var pending = PendingHighlight;
        if (pending is null || !isRegistered(pending)) return null;
        PendingHighlight = null;
        return pending;
    }
}
