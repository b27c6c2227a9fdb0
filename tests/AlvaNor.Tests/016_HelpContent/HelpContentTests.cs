using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AlvaNor;
using AlvaNor.Tests.NorriLorOnnx;
using AlvaNor.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using NorriLor.Core;
using NorriLor.Onnx;

namespace AlvaNor.Tests.HelpContent;

/// <summary>
/// The help the program ships: SolvaVel embeds 009_SolvaVel/Help/da/* as SolvaVel.Help.da.&lt;file&gt;,
/// so reading a file of that folder by its name is what EmbeddedHelpContentSource hands the help.
/// </summary>
internal sealed class ShippedHelpSource(string dir) : IHelpContentSource
{
    public async Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default)
    {
        var path = Path.Combine(dir, relativePath.Replace('/', '.'));
        return File.Exists(path) ? await File.ReadAllTextAsync(path, ct) : null;
    }

    public async Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default)
    {
        var path = Path.Combine(dir, relativePath.Replace('/', '.'));
        return File.Exists(path) ? await File.ReadAllBytesAsync(path, ct) : null;
    }
}

/// <summary>The help topics HelpSearchService searches, as the collection "help": CollectionSearchService writes its
/// embedding index as help.index.json + help.index.bin, the files VectorIndex.LoadAsync reads.</summary>
internal sealed class HelpTopicCollection(IReadOnlyList<HelpTopicRef> topics) : ISearchCollection
{
    public string Id => "help";
    public string Fingerprint => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        string.Join("\n", topics.Select(t => t.TopicId + " " + t.Title + " " + t.Text)))))[..16].ToLowerInvariant();
    public IReadOnlyList<SearchFieldSpec> Fields { get; } = [];
    public IEnumerable<SearchableItem> GetItems() => topics.Select(t => new SearchableItem(t.TopicId, t.Title,
        new Dictionary<string, string>(), new Dictionary<string, string> { ["0"] = t.Title + ". " + t.Text }));
    public Task ActivateAsync(string itemId) => Task.CompletedTask;
}

public class HelpContentTests
{
    private static readonly string Root = FindRoot();
    private static readonly string HelpDir = Path.Combine(Root, "009_SolvaVel", "Help", "da");
    private const string Guide = "guide-nyt-projekt";

    private static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "AlvaNor.sln")))
                return dir.FullName;
        throw new DirectoryNotFoundException("AlvaNor.sln not found above " + AppContext.BaseDirectory);
    }

    private static IEnumerable<string> Contexts() =>
        Directory.GetFiles(HelpDir, "*.md").Select(f => Path.GetFileNameWithoutExtension(f)!).Order();

    private static HelpDocument Document(string context) =>
        HelpDocumentParser.Parse(context, File.ReadAllText(Path.Combine(HelpDir, context + ".md")));

    private static HelpTreeFile Tree() =>
        HelpTreeFile.FromJson(File.ReadAllText(Path.Combine(HelpDir, "helptree.json")))
        ?? throw new InvalidDataException("helptree.json is not a help tree");

    private static HelpLibrary Library() =>
        new(new ShippedHelpSource(HelpDir), new HelpOptions { Guides = true });

    /// <summary>The help anchor ids the app's pages set on their HelpBubbles (009's source).</summary>
    private static HashSet<string> SourceAnchors()
    {
        var patterns = new[]
        {
            new Regex("<HelpBubble\\b[^>]*?\\bId=\"([^\"@]+)\"", RegexOptions.Singleline),
            new Regex("\"(?:Id|GroupedAnchorId|ValuesAnchorId|ActionsAnchorId)\",\\s*(?:\\(object\\?\\)\\()?\"([^\"]+)\""),
            new Regex("AddHelpBubble\\(\\w+,\\s*\\d+,\\s*\"([^\"]+)\""),
        };
        var ids = new HashSet<string>();
        foreach (var file in Directory.EnumerateFiles(Path.Combine(Root, "009_SolvaVel", "src"), "*.*", SearchOption.AllDirectories)
                     .Where(f => f.EndsWith(".razor") || f.EndsWith(".cs")))
        {
            var text = File.ReadAllText(file);
            foreach (var pattern in patterns)
                foreach (Match m in pattern.Matches(text))
                    ids.Add(m.Groups[1].Value.ToLowerInvariant());
        }
        return ids;
    }

    [Fact]
    public void EveryPage_ParsesIntoTitledSectionsWithTheirOwnAnchors()
    {
        foreach (var context in Contexts().Where(c => c != Guide))
        {
            var doc = Document(context);
            Assert.False(doc.IsGuide, context);
            Assert.NotEqual(context, doc.Title);
            Assert.NotEmpty(doc.Sections);
            Assert.All(doc.Sections, s => Assert.True(s.ExplicitAnchor, $"{context}: '{s.Title}' has no {{#anchor}}"));
            Assert.Equal(doc.Sections.Count, doc.Sections.Select(s => s.Anchor).Distinct().Count());
        }
    }

    [Fact]
    public void EveryTreeContext_HasADocument_AndItsRouteGivesThatContext()
    {
        var tree = Tree();
        var items = tree.AllItems().ToList();
        Assert.All(items, i => Assert.True(File.Exists(Path.Combine(HelpDir, i.Context + ".md")), i.Context + ".md is missing"));
        Assert.Equal(Contexts(), items.Select(i => i.Context).Order());

        // F1 opens the document of the page's route (the start page "" is mapped to "start" by SolvaVel).
        var options = new HelpOptions();
        Assert.All(items.Where(i => !string.IsNullOrEmpty(i.Route)), i => Assert.Equal(i.Context, options.ResolveContext(i.Route!)));
        Assert.Equal("", tree.FindContext("start")!.Route);
    }

    [Fact]
    public void Catalog_HoldsEveryDocumentAsItsMarkdownReads()
    {
        var catalog = HelpCatalogFile.FromJson(File.ReadAllText(Path.Combine(HelpDir, "catalog.json")))!.ToCatalog();

        foreach (var context in Contexts())
        {
            var doc = Document(context);
            var topics = context == "faq" ? catalog.Faq : catalog.Documents.Single(d => d.Context == context).Topics;
            if (doc.IsGuide)
            {
                Assert.True(catalog.Documents.Single(d => d.Context == context).IsGuide);
                continue;
            }
            Assert.Equal(
                doc.Sections.Select(s => (HelpTopicId.Make(context, s.Anchor), s.Title, string.Join(",", s.UiAnchors))),
                topics.Select(t => (t.TopicId, t.Title, string.Join(",", t.UiAnchors))));
            Assert.All(topics, t => Assert.False(string.IsNullOrWhiteSpace(t.Text), t.TopicId));
        }
    }

    [Fact]
    public async Task EveryHelpBubbleOfTheApp_OpensATopic()
    {
        var library = Library();
        var anchors = SourceAnchors();
        Assert.True(anchors.Count > 50, "the scan of 009 found too few help anchors");

        foreach (var anchor in anchors)
            Assert.True(await library.FindTopicForUiAnchorAsync(anchor, null) is not null, $"no help topic for the anchor '{anchor}'");
    }

    [Theory]
    [InlineData("alternative#alternativ-detaljer")]   // AlternativeDialog
    [InlineData("alternative#gruppe-detaljer")]       // GroupDialog
    [InlineData("alternative#grupper")]               // Alternative: the tab's suggested topic
    [InlineData("alternative#vedligeholdsplan")]
    [InlineData("alternative#bedoemmelse")]
    [InlineData("alternative-group-rows#importer-fra-udklipsholder")] // ClipboardImportDialog
    [InlineData("alternative-group-row#rowsettings")]  // RowCards' help buttons: the settings card and each cost type
    [InlineData("alternative-group-row#acquire")]
    [InlineData("alternative-group-row#maintain")]
    [InlineData("alternative-group-row#restore")]
    [InlineData("alternative-group-row#supply")]
    [InlineData("alternative-group-row#endoflife")]
    public async Task TopicsTheCodeOpens_Exist(string topicId)
    {
        Assert.NotNull(await Library().GetTopicAsync(topicId));
    }

    [Fact]
    public async Task Search_FindsATopicByAWordOfItsText()
    {
        var library = Library();
        var result = await new HelpSearchService(library, new ShippedHelpSource(HelpDir)).SearchAsync("diskonteres");

        Assert.Equal("developmentsets#kalkulationsrente", result.Hits[0].Topic.TopicId);
    }

    /// <summary>Writes the help's embedding index into Help/da with the all-MiniLM-L6-v2 model; runs only with
    /// NORRILOR_WRITE_HELP_INDEX=1 (the README says when).</summary>
    [Fact]
    public async Task WriteHelpIndex()
    {
        if (Environment.GetEnvironmentVariable("NORRILOR_WRITE_HELP_INDEX") != "1") return;
        var model = new OnnxEmbeddingProvider(OnnxEmbeddingTests.ModelDir(), EmbeddingPrefix.Passage);
        var search = new CollectionSearchService(model, model, HelpDir);
        var catalog = await Library().GetCatalogAsync();
        search.Register(new HelpTopicCollection(catalog.Documents.Where(d => !d.NoSearch).SelectMany(d => d.Topics).Concat(catalog.Faq).ToList()));
        await search.WaitForIndexAsync("help");
        Assert.True(search.SemanticReady("help"));
    }

    [Fact]
    public async Task Search_WithTheModel_FindsATopicByMeaning()
    {
        var before = Environment.GetEnvironmentVariable("NORRILOR_MODEL_DIR");
        Environment.SetEnvironmentVariable("NORRILOR_MODEL_DIR", OnnxEmbeddingTests.ModelDir());
        try
        {
            using var services = new ServiceCollection().AddLccbygWeb(TestProgram.ContentRoot).BuildServiceProvider();
            // "købspris" is no word of the help: the purchase price is the topic "Anskaffelse" ("Prisen for at købe og opføre…").
            var result = await services.CreateScope().ServiceProvider.GetRequiredService<HelpSearchService>().SearchAsync("købspris");

            Assert.True(result.SemanticUsed);
            Assert.Equal("alternative-group-row#acquire", result.Hits[0].Topic.TopicId);
        }
        finally
        {
            Environment.SetEnvironmentVariable("NORRILOR_MODEL_DIR", before);
        }
    }

    [Fact]
    public void Guide_OpensANewProjectAndValidatesAgainstTheAppAndTree()
    {
        var guide = GuideDocument.Parse(Document(Guide))!;
        var tree = Tree();

        Assert.Equal(GuideRequirement.NewProject, guide.Requires);
        Assert.Null(guide.Project); // no named template: the host opens the first of "Tomme skabeloner"
        var problems = GuideValidator.Validate(guide, new GuideValidationContext(
            SourceAnchors(),
            tree.AllItems().Select(i => i.Context).ToHashSet(),
            tree.AllItems().Where(i => i.Route is not null).Select(i => i.Route!).ToHashSet()));
        Assert.Empty(problems);
    }

    [Fact]
    public async Task Guide_WalksItsPagesHighlightsItsTargetsAndFinishes()
    {
        var guide = (await Library().GetGuideAsync(Guide))!;
        var runner = new GuideRunner();
        var revealed = new List<string>();
        GuideDocument? completed = null;
        runner.RevealRequested += revealed.Add;
        runner.Completed += g => completed = g;

        runner.Start(guide, "start", SourceAnchors());
        Assert.Equal(GuidePhase.WaitingForPage, runner.Phase);
        var visited = new List<string>();
        while (runner.Active)
        {
            if (runner.Phase == GuidePhase.WaitingForPage)
            {
                visited.Add(runner.Step!.EffectivePage!);
                runner.OnContextChanged(runner.Step!.EffectivePage!);
            }
            Assert.Equal(GuidePhase.ShowingStep, runner.Phase);
            runner.Next();
        }

        Assert.Equal(new[] { "project", "criteria" }, visited);
        Assert.Equal(guide.Steps.Select(s => s.Anchor), revealed);
        Assert.Same(guide, completed);
    }

    [Fact]
    public void LegacyTooltipHelp_HasTheCriterionRatingTopic()
    {
        // HelpService reads Help/symlinkda/<context>.md from the program's content root and picks the "## " part holding {#key}.
        foreach (var context in new[] { "shared", "criteria", "alternative" })
        {
            var text = File.ReadAllText(Path.Combine(Root, "011_AlvaNor", "Help", "symlinkda", context + ".md"));
            Assert.Contains(text.Split("## "), part => part.Contains("{#critereonrating}"));
        }
    }

    [Theory]
    [InlineData("Dashboard_Single_Alternative.svg", "chartarea_1 illustration_1")]
    [InlineData("Dashboard_CompareAlternatives.svg", "chartarea_1 chartarea_2")]
    public void DashboardTemplates_HoldTheAreasDashboardServiceFills(string file, string areas)
    {
        var svg = XDocument.Load(Path.Combine(Root, "011_AlvaNor", "wwwroot", "Images", file));
        XNamespace ns = "http://www.w3.org/2000/svg";

        // DashboardService blanks each text's tspan and places images by the areas' integer box.
        Assert.All(svg.Descendants(ns + "text"), t => Assert.NotNull(t.Element(ns + "tspan")));
        foreach (var id in areas.Split(' '))
        {
            var area = svg.Descendants().Single(e => (string?)e.Attribute("id") == id);
            Assert.All(new[] { "x", "y", "width", "height" }, a => Assert.True(int.TryParse((string?)area.Attribute(a), out _), id + " " + a));
        }
    }
}
