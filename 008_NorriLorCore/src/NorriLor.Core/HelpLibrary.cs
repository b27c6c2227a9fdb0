using System.Collections.Concurrent;

namespace NorriLor.Core;

/// <summary>
/// Hjälpbibliotek: laddas med en innehållskälla och options. Parsade
/// dokument, katalogen och maskinträdet cachas per bibliotek tills
/// <see cref="Invalidate"/> anropas.
/// </summary>
public sealed class HelpLibrary {
    private IHelpContentSource _source;
    private HelpOptions _options;
    /// <summary>
    /// Caching the Task rather than its result lets concurrent callers for one context share a
    /// single read and parse. A faulted load stays cached until Invalidate. GetOrAdd may start the
    /// factory more than once under a race, but only one Task is kept.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task<HelpDocument?>> _documents = new();
    private Task<HelpCatalog>? _catalog;
    private Task<HelpTreeFile?>? _tree;

    public HelpLibrary(IHelpContentSource source, HelpOptions options) {
        _source = source;
        _options = options;
    }

    public HelpOptions Options => _options;
    /// <summary>Ökar vid Invalidate; konsumenters per-generation-cache nycklar på detta.</summary>
    public int Generation { get; private set; }

    /// <summary>Släpp cachad parsning/katalog — nästa uppslag läser om.</summary>
    public void Invalidate() { _documents.Clear(); _catalog = null; _tree = null; Generation++; }

    /// <summary>Maskinträdet (helptree.json); null om filen saknas.
    /// Laddas en gång per generation.</summary>
    public Task<HelpTreeFile?> GetTreeAsync(CancellationToken ct = default)
        => _tree ??= LoadTreeAsync();

    /// <summary>
    /// Takes no token, so the cached task is shared by every caller in this generation. A missing
    /// file caches null until Invalidate.
    /// </summary>
    private async Task<HelpTreeFile?> LoadTreeAsync() {
        string? text = await _source.ReadTextAsync("helptree.json").ConfigureAwait(false);
        return text is null ? null : HelpTreeFile.FromJson(text);
    }

    /// <summary>route för ett context: options i första hand, MED FALLBACK till
    /// maskinträdet (helptree.json).</summary>
    public async Task<string?> ResolveRouteAsync(string uiAnchor, string context, CancellationToken ct = default) {
        // Options always win. The tree is read only when options return null.
        string? route = _options.ResolveRoute(uiAnchor, context);
        if (route is not null) return route;
        return (await GetTreeAsync(ct).ConfigureAwait(false))?.FindContext(context)?.Route;
    }

    /// <summary>Parsat dokument per context; cachas per bibliotek.</summary>
    public Task<HelpDocument?> GetDocumentAsync(string context, CancellationToken ct = default) {
        // Normalizing before the lookup makes spelling variants of one context share a single
        // cache entry.
        context = HelpDocumentParser.NormalizeContext(context);
        return _documents.GetOrAdd(context, LoadDocumentAsync);
    }

    /// <summary>En GUIDE — fullständig tolkning; null när Guides är avslaget
    /// eller dokumentet saknas.</summary>
    public async Task<GuideDocument?> GetGuideAsync(string context, CancellationToken ct = default) {
        // Checked before any read, so a disabled guide never loads its document.
        if (!_options.Guides) return null;
        var doc = await GetDocumentAsync(context, ct).ConfigureAwait(false);
        return doc is null ? null : GuideDocument.Parse(doc, _options.ResolveContext);
    }

    /// <summary>Ett enskilt avsnitt per id (context#avsnitt).</summary>
    public async Task<HelpSection?> GetTopicAsync(string topicId, CancellationToken ct = default) {
        // A malformed id returns null without touching the source.
        if (!HelpTopicId.TryParse(topicId, out string context, out string anchor)) return null;
        var doc = await GetDocumentAsync(context, ct).ConfigureAwait(false);
        return doc?.FindSection(anchor);
    }

    /// <summary>Katalog: läs build-genererad catalog.json om den finns, annars
    /// BYGG den från markdownen. Cachas per bibliotek.</summary>
    public Task<HelpCatalog> GetCatalogAsync(CancellationToken ct = default)
        => _catalog ??= BuildCatalogAsync();

    /// <summary>
    /// Filtering after loading covers both catalog.json and a catalog built from markdown.
    /// </summary>
    private async Task<HelpCatalog> BuildCatalogAsync() {
        var cat = await LoadCatalogAsync().ConfigureAwait(false);
        if (_options.Guides) return cat;
        // Guides av: plocka ut dem. Anchor-mappningen (uiAnchor→ämne) BEHÅLLS.
        var documents = cat.Documents.Where(d => !d.IsGuide).ToList();
        // Returns the same instance when nothing was removed.
        if (documents.Count == cat.Documents.Count) return cat;
        return new HelpCatalog { Documents = documents, Faq = cat.Faq, AnchorMap = cat.AnchorMap };
    }

    private async Task<HelpCatalog> LoadCatalogAsync() {
        string? json = await _source.ReadTextAsync("catalog.json").ConfigureAwait(false);
        if (json is not null) {
            HelpCatalogFile? file = HelpCatalogFile.FromJson(json);
            // An unparseable catalog.json falls through to building, exactly like a missing file.
            if (file is not null) return file.ToCatalog();
        }
        // Ingen byggd katalog: bygg den från options' contexts.
        var contexts = _options.Contexts
                           .Select(HelpDocumentParser.NormalizeContext).Distinct().ToList();
        // The FAQ context is always included, even when Contexts omits it.
        if (!contexts.Contains(_options.FaqContext)) contexts.Add(_options.FaqContext);
        var documents = new List<HelpDocRef>();
        var faq = new List<HelpTopicRef>();
        var anchorMap = new Dictionary<string, List<HelpTopicRef>>();
        foreach (string context in contexts) {
            // Going through GetDocumentAsync puts these parses in the same cache that later
            // lookups use.
            var document = await GetDocumentAsync(context).ConfigureAwait(false);
            if (document is null) continue;
            // En GUIDE parsas fullt, men ger inga avsnitt i katalogen.
            var sections = document.IsGuide
                ? new List<HelpTopicRef>()
                : document.Sections.Select(s => ToTopicRef(document.Context, s)).ToList();
            foreach (var section in sections) {
                foreach (string ui in section.UiAnchors) {
                    // A UI anchor found in several sections maps to all of them, in context order.
                    if (!anchorMap.TryGetValue(ui, out var list)) anchorMap[ui] = list = new List<HelpTopicRef>();
                    list.Add(section);
                }
            }
            // FAQ sections feed Faq and the anchor map but never Documents.
            if (context == _options.FaqContext) faq.AddRange(sections);
            else documents.Add(new HelpDocRef(document.Context, document.Title, sections, document.NoSearch, document.IsGuide));
        }
        return new HelpCatalog {
            Documents = documents,
            Faq = faq,
            AnchorMap = anchorMap.ToDictionary(p => p.Key, p => (IReadOnlyList<HelpTopicRef>)p.Value)
        };
    }

    /// <summary>Ämnet för ett uiAnchor. Avsnitt i preferContext och i det
    /// delade dokumentet prövas först; därefter katalogens anchor-mappning.</summary>
    public async Task<HelpTopicRef?> FindTopicForUiAnchorAsync(string uiAnchor, string? preferContext, CancellationToken ct = default) {
        // Trimmed and lowercased to match FindSection's keys. A whitespace-only anchor returns
        // null.
        uiAnchor = uiAnchor.Trim().ToLowerInvariant();
        if (uiAnchor.Length == 0) return null;
        // AVSNITTET FÖRST: föredragen sektion, därefter det delade dokumentet.
        foreach (string? pc in new[] { preferContext, _options.SharedContext }) {
            // A null or empty preferred or shared context is skipped.
            if (string.IsNullOrEmpty(pc)) continue;
            var pd = await GetDocumentAsync(pc, ct).ConfigureAwait(false);
            var psec = pd?.FindSection(uiAnchor);
            if (pd is not null && psec is not null) return ToTopicRef(pd.Context, psec);
        }
        return (await GetCatalogAsync(ct).ConfigureAwait(false))
               .TopicForUiAnchor(uiAnchor, preferContext);
    }

    /// <summary>
    /// The context is already normalized here; for example, "start" reads "start.md".
    /// </summary>
    private async Task<HelpDocument?> LoadDocumentAsync(string context) {
        string? text = await _source.ReadTextAsync(context + ".md").ConfigureAwait(false);
        // null = saknas i KÄLLAN — INTE ett fel.
        return text is null ? null : HelpDocumentParser.Parse(context, text);
    }

    /// <summary>
    /// Text carries the section markdown, and Hash is left empty.
    /// </summary>
    private static HelpTopicRef ToTopicRef(string context, HelpSection section) =>
        new HelpTopicRef(HelpTopicId.Make(context, section.Anchor), context, section.Anchor, section.Title, section.UiAnchors, section.Markdown);
}
