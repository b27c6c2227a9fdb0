using NorriLor.Core;

namespace AlvaNor.Tests.NorriLorCore;

/// <summary>Library rows as a search collection: id → (name, account plan).</summary>
internal sealed class RowCollection(string id, params (string Id, string Name, string Plan)[] rows) : ISearchCollection
{
    public string Id { get; } = id;
    public string Fingerprint => string.Join("|", rows.Select(r => r.Name + r.Plan));
    public IReadOnlyList<SearchFieldSpec> Fields { get; } = [new("navn", 1.0), new("kontoplan", 0.3)];

    public IEnumerable<SearchableItem> GetItems() => rows.Select(r => new SearchableItem(r.Id, r.Name,
        new Dictionary<string, string> { ["navn"] = r.Name, ["kontoplan"] = r.Plan },
        new Dictionary<string, string> { ["navn"] = r.Name }));

    public Task ActivateAsync(string itemId) => Task.CompletedTask;
}

/// <summary>
/// A tiny embedding model: one dimension per concept, a text's vector counts the words of each
/// concept it holds. Counts the texts it embedded.
/// </summary>
internal sealed class ConceptEmbeddings : IEmbeddingProvider
{
    private static readonly string[][] Concepts =
    [
        ["tegltag", "tagsten", "tagdækning", "tag"],
        ["betondæk", "gulv", "beton"],
        ["vindue", "rude", "glas"],
    ];

    public int Embedded;
    public string Model => "concepts-v1";

    public Task<float[][]> EmbedAsync(IReadOnlyList<string> texts, CancellationToken ct = default)
    {
        Interlocked.Add(ref Embedded, texts.Count);
        return Task.FromResult(texts.Select(t =>
        {
            var words = t.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Concepts.Select(c => (float)words.Count(c.Contains)).Append(0.1f).ToArray();
        }).ToArray());
    }
}

public class CollectionSearchTests
{
    private static RowCollection Rows() => new("library-master",
        ("0", "Tegltag røde", "Tage"),
        ("1", "Betondæk", "Vinduer og døre"),
        ("2", "Vindue træ", "Vinduer og døre"));

    [Fact]
    public async Task Finds_row_by_field_word_ranks_weighted_fields_and_tolerates_misspelling()
    {
        var search = new CollectionSearchService(null, null, null);
        search.Register(Rows());

        Assert.False(search.SemanticAvailable);
        Assert.Equal("1", (await search.SearchAsync("library-master", "beton", 10))[0].ItemId);

        var weighted = await search.SearchAsync("library-master", "vinduer", 10);
        Assert.Equal(["2", "1"], weighted.Select(h => h.ItemId));
        Assert.True(weighted[0].Score > weighted[1].Score);

        Assert.Equal("0", (await search.SearchAsync("library-master", "tgeltag", 10))[0].ItemId);
        Assert.Empty(await search.SearchAsync("library-master", "asfalt", 10));
        Assert.Empty(await search.SearchAsync("ukendt", "beton", 10));
    }

    [Fact]
    public async Task Semantic_index_is_built_persisted_and_finds_row_sharing_no_word()
    {
        var dir = Path.Combine(Path.GetTempPath(), "norrilor-index-" + Guid.NewGuid().ToString("N"));
        try
        {
            var model = new ConceptEmbeddings();
            var search = new CollectionSearchService(model, model, dir);
            search.Register(Rows());

            var updates = new List<CollectionSearchUpdate>();
            await foreach (var update in search.SearchStreamAsync("library-master", "tagsten", 10))
                updates.Add(update);

            Assert.True(search.SemanticReady("library-master"));
            Assert.Equal(new CollectionIndexProgress(3, 3), search.GetIndexProgress("library-master"));
            var last = updates[^1];
            Assert.True(last.Final && last.Semantic);
            Assert.Equal("0", last.Hits[0].ItemId);
            Assert.True(File.Exists(Path.Combine(dir, "library-master.index.json")));

            // A new service with the same model and rows reads the index instead of embedding the rows.
            var reloaded = new ConceptEmbeddings();
            var again = new CollectionSearchService(reloaded, reloaded, dir);
            again.Register(Rows());
            await again.WaitForIndexAsync("library-master");
            Assert.Equal("0", (await again.SearchAsync("library-master", "tagsten", 10))[0].ItemId);
            Assert.Equal(1, reloaded.Embedded);
        }
        finally
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
