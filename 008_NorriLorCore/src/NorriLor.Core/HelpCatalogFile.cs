using System.Text.Json;

namespace NorriLor.Core;

/// <summary>
/// The built catalog (<c>catalog.json</c>): every document with its topics (section title,
/// UI anchors, plain text and a content hash), the FAQ topics, and extra UI-anchor → topic-id
/// mappings. Read as an alternative to parsing every page.
/// </summary>
public sealed class HelpCatalogFile
{
    public List<Doc> Documents { get; set; } = new();
    public List<Topic> Faq { get; set; } = new();
    /// <summary>ui-anchor → topic ids, added to the UI anchors the topics carry themselves.</summary>
    public Dictionary<string, List<string>> AnchorMap { get; set; } = new();

    public sealed class Doc
    {
        public string Context { get; set; } = "";
        public string Title { get; set; } = "";
        public bool NoSearch { get; set; }
        public bool IsGuide { get; set; }
        public List<Topic> Topics { get; set; } = new();
    }

    public sealed class Topic
    {
        /// <summary>Optional; made from the context and anchor when absent.</summary>
        public string? TopicId { get; set; }
        public string? Context { get; set; }
        public string Anchor { get; set; } = "";
        public string Title { get; set; } = "";
        public List<string> UiAnchors { get; set; } = new();
        public string Text { get; set; } = "";
        public string Hash { get; set; } = "";
    }

    public static HelpCatalogFile? FromJson(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<HelpCatalogFile>(json, HelpTreeFile.Json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public HelpCatalog ToCatalog()
    {
        HelpTopicRef Ref(Topic t, string? docContext)
        {
            string context, anchor;
            if (!string.IsNullOrEmpty(t.TopicId) && HelpTopicId.TryParse(t.TopicId, out context, out anchor))
            {
            }
            else
            {
                context = HelpDocumentParser.NormalizeContext(t.Context ?? docContext ?? "");
                anchor = t.Anchor.Trim().ToLowerInvariant();
            }
            return new HelpTopicRef(HelpTopicId.Make(context, anchor), context, anchor, t.Title,
                (t.UiAnchors ?? new()).Select(a => a.Trim().ToLowerInvariant()).ToList(), t.Text ?? "", t.Hash ?? "");
        }

        var documents = (Documents ?? new()).Select(d =>
        {
            var context = HelpDocumentParser.NormalizeContext(d.Context);
            return new HelpDocRef(context, d.Title, (d.Topics ?? new()).Select(t => Ref(t, context)).ToList(), d.NoSearch, d.IsGuide);
        }).ToList();
        var faq = (Faq ?? new()).Select(t => Ref(t, null)).ToList();

        var all = documents.SelectMany(d => d.Topics).Concat(faq).ToList();
        var byId = new Dictionary<string, HelpTopicRef>();
        foreach (var t in all) byId.TryAdd(t.TopicId, t);

        var map = new Dictionary<string, List<HelpTopicRef>>();
        void Add(string ui, HelpTopicRef t)
        {
            if (!map.TryGetValue(ui, out var list)) map[ui] = list = new List<HelpTopicRef>();
            if (!list.Contains(t)) list.Add(t);
        }
        foreach (var t in all)
            foreach (var ui in t.UiAnchors)
                Add(ui, t);
        foreach (var (ui, ids) in AnchorMap ?? new())
            foreach (var id in ids)
                if (byId.TryGetValue(id.Trim().ToLowerInvariant(), out var t))
                    Add(ui.Trim().ToLowerInvariant(), t);

        return new HelpCatalog
        {
            Documents = documents,
            Faq = faq,
            AnchorMap = map.ToDictionary(p => p.Key, p => (IReadOnlyList<HelpTopicRef>)p.Value),
        };
    }
}
