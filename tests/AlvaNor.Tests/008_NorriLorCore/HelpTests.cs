using NorriLor.Core;

namespace AlvaNor.Tests.NorriLorCore;

/// <summary>Help files held in memory, as a content source.</summary>
internal sealed class MemoryHelpSource(Dictionary<string, string> files) : IHelpContentSource
{
    public Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default) =>
        Task.FromResult(files.TryGetValue(relativePath, out var text) ? text : null);

    public Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default) =>
        Task.FromResult(files.TryGetValue(relativePath, out var text) ? System.Text.Encoding.UTF8.GetBytes(text) : null);
}

/// <summary>Help files whose vector index cannot be read.</summary>
internal sealed class UnreadableIndexSource : IHelpContentSource
{
    public Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default) =>
        throw new IOException("help.index.json er låst");

    public Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default) =>
        throw new IOException("help.index.bin er låst");
}

public class HelpTests
{
    private const string Alternative = """
        ---
        title: Alternativer
        ---
        Her sammenlignes alternativer.

        ## Alternativ detaljer {#alternativ-detaljer}
        ui: alt-details, alt-panel
        Navn og levetid for alternativet.

        ## Bedømmelse
        Kriterier vurderes med point.
        """;

    private const string Shared = """
        # Fælles
        ## Hovedmenu {#hovedmenu}
        Menuen øverst i vinduet.
        """;

    private static HelpLibrary Library()
    {
        var options = new HelpOptions();
        options.Contexts.Add("alternative");
        options.Contexts.Add("shared");
        return new HelpLibrary(new MemoryHelpSource(new()
        {
            ["alternative.md"] = Alternative,
            ["shared.md"] = Shared,
        }), options);
    }

    [Fact]
    public void Parser_reads_front_matter_title_intro_and_sections()
    {
        var doc = HelpDocumentParser.Parse("/Alternative/Group/Rows", """
            ---
            title: "Start side"
            search: false
            ---
            Indledning.

            ## Første trin {#Trin-1}
            Tekst.
            ```
            ## ikke en overskrift
            ```
            ## Øvrige Æbler & Ål
            Mere.
            """);

        Assert.Equal("alternative-group-rows", doc.Context);
        Assert.Equal("Start side", doc.Title);
        Assert.True(doc.NoSearch);
        Assert.Equal("Indledning.", doc.Intro);
        Assert.Equal(["trin-1", "oevrige-aebler-aal"], doc.Sections.Select(s => s.Anchor));
        Assert.True(doc.Sections[0].ExplicitAnchor);
        Assert.False(doc.Sections[1].ExplicitAnchor);
        Assert.Contains("## ikke en overskrift", doc.Sections[0].Markdown);
        Assert.StartsWith("## Første trin", doc.Sections[0].Markdown);
    }

    [Fact]
    public async Task Library_finds_topic_by_id_and_by_ui_anchor()
    {
        var library = Library();

        var doc = await library.GetDocumentAsync("Alternative");
        Assert.Equal("Alternativer", doc!.Title);
        Assert.Equal("Bedømmelse", (await library.GetTopicAsync("alternative#bedoemmelse"))!.Title);
        Assert.DoesNotContain("ui:", (await library.GetTopicAsync("alternative#alternativ-detaljer"))!.Markdown);

        Assert.Equal("alternative#alternativ-detaljer", (await library.FindTopicForUiAnchorAsync("ALT-panel", "alternative"))!.TopicId);
        Assert.Equal("shared#hovedmenu", (await library.FindTopicForUiAnchorAsync("hovedmenu", "alternative"))!.TopicId);
        Assert.Equal("alternative#alternativ-detaljer", (await library.GetCatalogAsync()).TopicForUiAnchor("alt-details")!.TopicId);
        Assert.Null(await library.GetTopicAsync("alternative#findes-ikke"));
    }

    [Fact]
    public async Task Search_finds_topic_by_words_of_its_text_and_ranks_title_hits_first()
    {
        var library = Library();
        var search = new HelpSearchService(library, new MemoryHelpSource(new()));

        var byText = await search.SearchAsync("kriterier point");
        Assert.False(byText.SemanticUsed);
        Assert.Equal("alternative#bedoemmelse", byText.Hits[0].Topic.TopicId);

        var misspelt = await search.SearchAsync("levetdi");
        Assert.Equal("alternative#alternativ-detaljer", misspelt.Hits[0].Topic.TopicId);

        var byTitle = await search.SearchAsync("alternativer");
        Assert.Equal("alternative", byTitle.Hits[0].DocContext);
        Assert.True(byTitle.Hits[0].Score > byTitle.Hits[1].Score);
    }

    [Fact]
    public async Task Ask_refuses_without_chat_provider()
    {
        var library = Library();
        var ask = new HelpAskService(library, new HelpSearchService(library, new MemoryHelpSource(new())));

        Assert.False(ask.CanAsk);
        await Assert.ThrowsAsync<InvalidOperationException>(() => ask.AskAsync("Hvad er et alternativ?"));
    }

    [Fact]
    public async Task Search_falls_back_to_lexical_when_the_index_cannot_be_read()
    {
        var search = new HelpSearchService(Library(), new UnreadableIndexSource(), new ConceptEmbeddings());

        var result = await search.SearchAsync("kriterier point");

        Assert.False(result.SemanticUsed);
        Assert.Equal("alternative#bedoemmelse", result.Hits[0].Topic.TopicId);
    }
}
