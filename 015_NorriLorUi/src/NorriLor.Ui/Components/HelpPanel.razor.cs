using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using NorriLor.Core;

namespace NorriLor.Ui;

/// <summary>
/// The help drawer: contents (helptree.json, or the options' TOC), search, one document or one
/// topic with "show me where", the FAQ, the guides with their progress and a start button, the
/// overlay toggle, and — in authoring mode — the guide editor. What it shows is
/// <see cref="HelpState"/>; the app opens it through that.
/// </summary>
public partial class HelpPanel : IDisposable
{
    [Inject] private HelpState State { get; set; } = default!;
    [Inject] private HelpLibrary Library { get; set; } = default!;
    [Inject] private HelpSearchService Search { get; set; } = default!;
    [Inject] private HelpAskService Ask { get; set; } = default!;
    [Inject] private HelpAnchorRegistry Registry { get; set; } = default!;
    [Inject] private GuideState Guide { get; set; } = default!;
    [Inject] private HelpStrings Text { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    private sealed record TocGroup(string Title, IReadOnlyList<HelpTreeFile.Item> Items);

    private IGuideProgressStore? Progress;
    private string _query = "";
    private bool _searching;
    private HelpSearchResult? _result;
    private int _searchSeq;
    private bool _asking;
    private bool _askError;
    private HelpAnswer? _answer;
    private HelpDocument? _doc;
    private HelpSection? _section;
    private HelpDocument? _pageDoc;
    private List<TocGroup> _groups = [];
    private List<HelpTopicRef> _faq = [];
    private List<GuideDocument> _guides = [];
    private string? _guideMessage;
    private GuideDocument? _completed;
    private bool _editing;
    private GuideDocument? _editGuide;

    private string CurrentContext
    {
        get
        {
            var relative = Nav.ToBaseRelativePath(Nav.Uri);
            var cut = relative.IndexOfAny(['?', '#']);
            return Library.Options.ResolveContext(cut >= 0 ? relative[..cut] : relative);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        Progress = Services.GetService<IGuideProgressStore>();
        State.Changed += OnStateChanged;
        Guide.Changed += OnGuideChanged;
        Guide.Runner.Completed += OnGuideCompleted;
        Nav.LocationChanged += OnLocationChanged;
        await LoadAsync();
    }

    private void OnStateChanged() => InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => OnStateChanged();
    private void OnGuideChanged() => InvokeAsync(StateHasChanged);
    private void OnGuideCompleted(GuideDocument guide) => _completed = guide;

    /// <summary>Reads what the current view needs; the library caches it.</summary>
    private async Task LoadAsync()
    {
        if (!State.PanelOpen) return;

        _doc = State.Context is { } context && State.View != HelpView.Toc ? await Library.GetDocumentAsync(context) : null;
        _section = _doc is not null && State.TopicId is { } topic && HelpTopicId.TryParse(topic, out _, out var anchor)
            ? _doc.FindSection(anchor)
            : null;
        _pageDoc = await Library.GetDocumentAsync(CurrentContext);
        if (_pageDoc is { IsGuide: true }) _pageDoc = null;

        var catalog = await Library.GetCatalogAsync();
        var tree = await Library.GetTreeAsync();
        var titles = catalog.Documents.ToDictionary(d => d.Context, d => d.Title);
        var guideContexts = new List<string>();

        _groups = [];
        if (Library.Options.Toc.Count > 0)
        {
            foreach (var tab in Library.Options.Toc)
                _groups.Add(new TocGroup(tab.Title, tab.Contexts.Select(HelpDocumentParser.NormalizeContext)
                    .Select(c => new HelpTreeFile.Item { Context = c, Title = titles.GetValueOrDefault(c) ?? tree?.FindContext(c)?.Title ?? c })
                    .ToList()));
        }
        else if (tree is not null)
        {
            foreach (var group in tree.Groups)
            {
                var items = group.Items.Where(i => !IsGuideContext(i.Context)).ToList();
                if (items.Count > 0) _groups.Add(new TocGroup(group.Title, items));
            }
        }

        if (tree is not null)
            guideContexts.AddRange(tree.AllItems().Select(i => HelpDocumentParser.NormalizeContext(i.Context)).Where(IsGuideContext));

        // Documents of the catalog that no group lists.
        var listed = _groups.SelectMany(g => g.Items).Select(i => HelpDocumentParser.NormalizeContext(i.Context)).ToHashSet();
        var other = catalog.Documents
            .Where(d => !d.IsGuide && !listed.Contains(d.Context) && d.Context != Library.Options.FaqContext)
            .Select(d => new HelpTreeFile.Item { Context = d.Context, Title = d.Title })
            .ToList();
        if (other.Count > 0) _groups.Add(new TocGroup(Text.Other, other));
        guideContexts.AddRange(catalog.Documents.Where(d => d.IsGuide).Select(d => d.Context));

        _faq = catalog.Faq.ToList();

        _guides = [];
        if (Guide.Enabled)
        {
            foreach (var ctx in guideContexts.Distinct())
                if (await Library.GetGuideAsync(ctx) is { } guide)
                    _guides.Add(guide);
        }
    }

    private static bool IsGuideContext(string context)
        => HelpDocumentParser.NormalizeContext(context).StartsWith(GuideDocument.ContextPrefix, StringComparison.Ordinal);

    private void OnOpenChanged(bool open)
    {
        if (!open) State.ClosePanel();
    }

    private async Task SearchAsync(string? query)
    {
        _query = query ?? "";
        _answer = null;
        _askError = false;
        var seq = ++_searchSeq;
        if (string.IsNullOrWhiteSpace(_query))
        {
            _result = null;
            return;
        }

        _searching = true;
        var result = await Search.SearchAsync(_query);
        if (seq != _searchSeq) return;   // a newer query is under way
        _result = result;
        _searching = false;
    }

    private void OpenHit(HelpSearchHit hit)
    {
        _query = "";
        _result = null;
        if (hit.DocContext is not null) State.OpenDocument(hit.DocContext);
        else State.OpenTopic(hit.Topic.TopicId);
    }

    private async Task AskAsync()
    {
        _asking = true;
        _askError = false;
        _answer = null;
        try
        {
            _answer = await Ask.AskAsync(_query);
        }
        catch (Exception)
        {
            _askError = true;
        }
        finally
        {
            _asking = false;
        }
    }

    /// <summary>The suggested topic when it belongs to this page, else this page's document.</summary>
    private void OpenForThisPage()
    {
        var here = CurrentContext;
        if (State.SuggestedTopic is { } topic && HelpTopicId.TryParse(topic, out var ctx, out _) && ctx == here)
            State.OpenTopic(topic);
        else
            State.OpenDocument(here);
    }

    /// <summary>The section's text without its heading line — the crumbs carry the title.</summary>
    private static string Body(HelpSection section)
    {
        var text = section.Markdown;
        if (!text.StartsWith('#')) return text;
        var newline = text.IndexOf('\n');
        return newline < 0 ? "" : text[(newline + 1)..];
    }

    /// <summary>The UI anchors a section explains: its listed ones, then its own anchor.</summary>
    private static List<string> AnchorsOf(HelpSection section) => [.. section.UiAnchors, section.Anchor];

    /// <summary>
    /// Rings the element the section explains; when it is on another page, goes there first
    /// and leaves the highlight pending until the element registers.
    /// </summary>
    private async Task ShowMeWhereAsync(string context, HelpSection section)
    {
        var anchors = AnchorsOf(section);
        var registered = Registry.Current.Select(a => a.Id).ToHashSet();
        var here = anchors.FirstOrDefault(registered.Contains);
        if (here is not null)
        {
            State.RequestHighlight(here);
            return;
        }

        var route = await Library.ResolveRouteAsync(anchors[0], context);
        if (route is null) return;
        Nav.NavigateTo(route.TrimStart('/'));
        State.RequestHighlight(anchors[0]);
    }

    private async Task StartGuideAsync(GuideDocument guide)
    {
        _guideMessage = null;
        _completed = null;
        if (!await Guide.StartAsync(guide, 0))
            _guideMessage = Guide.Message;
    }

    private void OpenEditor(GuideDocument? guide)
    {
        _editGuide = guide;
        _editing = true;
    }

    private void CloseEditor()
    {
        _editing = false;
        _editGuide = null;
    }

    public void Dispose()
    {
        State.Changed -= OnStateChanged;
        Guide.Changed -= OnGuideChanged;
        Guide.Runner.Completed -= OnGuideCompleted;
        Nav.LocationChanged -= OnLocationChanged;
    }
}
