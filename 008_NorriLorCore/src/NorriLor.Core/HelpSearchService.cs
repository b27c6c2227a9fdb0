/*
 * Searches the catalog's searchable topics and FAQ by merging lexical scores with optional cosine
 * scores from a vector index, then adds whole-document hits whose titles match every query word.
 * The vector index is loaded lazily from the content source and cached as a task, which is cleared
 * when the library's generation changes, a load fails or a load is cancelled. Results get a small
 * FAQ ranking boost and are cut to top.
 */
namespace NorriLor.Core;

public sealed record HelpSearchHit(HelpTopicRef Topic, double Score, string Snippet, bool IsFaq, string? DocContext = null);

public sealed record HelpSearchResult(IReadOnlyList<HelpSearchHit> Hits, bool SemanticUsed)
{
    public static readonly HelpSearchResult Empty = new(Array.Empty<HelpSearchHit>(), false);
}

/// <summary>
/// Hybrid search: always lexical;
/// when an embedding provider is registered and a vector index exists, scores consolidate —
/// lexical 0.35 + cosine 0.65. Any unavailability silently falls back to lexical-only.
/// </summary>
public sealed class HelpSearchService(
    HelpLibrary library,
    IHelpContentSource source,
    IEmbeddingProvider? embeddings = null)
{
    private const double LexicalWeight = 0.35;
    private const double SemanticWeight = 0.65;

    /// <summary>
    /// Starts at -1 so the first comparison with library.Generation resets the cache unless the
    /// generation is itself -1.
    /// </summary>
    private int _indexGeneration = -1;
    /// <summary>
    /// Holds the load task rather than its result, so later queries await the same load instead of
    /// starting another.
    /// </summary>
    private Task<VectorIndex?>? _index;

    public async Task<HelpSearchResult> SearchAsync(string query, int top = 8, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(query))
            return HelpSearchResult.Empty;

        var catalog = await library.GetCatalogAsync(ct).ConfigureAwait(false);
        // Topics of NoSearch documents are left out, while FAQ topics are always searched.
        var all = (catalog.Documents.Where(d => !d.NoSearch).SelectMany(d => d.Topics)).Concat(catalog.Faq).ToList();
        var faqIds = catalog.Faq.Select(t => t.TopicId).ToHashSet();
        // TryAdd keeps the first topic seen per id, so a document topic wins over a FAQ topic with
        // the same id.
        var byId = new Dictionary<string, HelpTopicRef>();
        foreach (var t in all)
            byId.TryAdd(t.TopicId, t);

        // Fetching twice the requested count leaves room for semantic merging and the score
        // filter; top 8 asks for 16.
        var lexical = LexicalSearch.Search(all, query, top * 2);
        var scores = lexical.ToDictionary(h => h.Topic.TopicId, h => (Lexical: h.Score, Semantic: 0.0, Snippet: h.Snippet));

        var semanticUsed = false;
        if (embeddings is not null)
        {
            if (_indexGeneration != library.Generation)
            {
                _index = null;
                _indexGeneration = library.Generation;
            }
            _index ??= VectorIndex.LoadAsync(source, ct);
            VectorIndex? index;
            try
            {
                index = await _index.ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Clears the cached task so a cancelled load is not reused by the next query.
                _index = null;
                throw;
            }
            catch
            {
                // Index unavailable → lexical-only fallback; retry the load next query.
                _index = null;
                index = null;
            }
            // Skip on a model mismatch.
            if (index is not null && !string.Equals(index.Model, embeddings.Model, StringComparison.Ordinal))
                index = null;
            if (index is not null)
            {
                try
                {
                    var vectors = await embeddings.EmbedAsync(new[] { query }, ct).ConfigureAwait(false);
                    foreach (var (topicId, cos) in index.Search(vectors[0], top * 2))
                    {
                        // Skips ids outside the searchable set and non-positive similarities.
                        if (!byId.ContainsKey(topicId) || cos <= 0f)
                            continue;
                        // A topic found only semantically gets the first 140 characters of its
                        // text as snippet.
                        var entry = scores.TryGetValue(topicId, out var s) ? s : (Lexical: 0.0, Semantic: 0.0, Snippet: Truncate(byId[topicId].Text));
                        entry.Semantic = cos;
                        scores[topicId] = entry;
                    }
                    semanticUsed = true;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown instead of being swallowed by the fallback below.
                    throw;
                }
                catch
                {
                    // Provider down → lexical-only fallback for this query.
                }
            }
        }

        // With semantic scoring, lexical 0.4 and cosine 0.8 give 0.35×0.4 + 0.65×0.8 = 0.66; hits
        // at or below 0.05 are dropped, and FAQ hits sort as if 0.02 higher without changing their
        // score.
        var combined = scores
            .Select(pair => new HelpSearchHit(
                byId[pair.Key],
                semanticUsed ? LexicalWeight * pair.Value.Lexical + SemanticWeight * pair.Value.Semantic : pair.Value.Lexical,
                pair.Value.Snippet,
                faqIds.Contains(pair.Key)))
            .Where(h => h.Score > 0.05)
            .Concat(DocumentHits(catalog, query))
            .OrderByDescending(h => h.IsFaq ? h.Score + 0.02 : h.Score)
            .Take(top)
            .ToList();
        return new HelpSearchResult(combined, semanticUsed);
    }

    // Document-level hits: a search naming a document (e.g. "gør klar") must
    // find the document itself — chunk-level lexical never matched the title. Every query word
    // matches a title word by prefix, so the document becomes findable.
    private static IEnumerable<HelpSearchHit> DocumentHits(HelpCatalog catalog, string query)
    {
        // A query with no tokens yields no document hits.
        var queryTokens = LexicalSearch.Tokenize(query);
        if (queryTokens.Count == 0)
            yield break;
        foreach (var doc in catalog.Documents)
        {
            if (doc.NoSearch)
                continue;
            var titleTokens = LexicalSearch.Tokenize(doc.Title);
            if (titleTokens.Count == 0)
                continue;
            // Inflection-tolerant word match: equal or sharing a stem (e.g. "gør" ~ "gøre").
            var matched = queryTokens.Count(qt =>
                titleTokens.Any(t => t == qt || (qt.Length >= 4 && t.StartsWith(qt, StringComparison.Ordinal))));
            // Every query token must match a title token, either exactly or, when it has four or
            // more characters, as a prefix.
            if (matched < queryTokens.Count)
                continue;
            // A synthetic topic with id context + "#" and empty text stands for the whole
            // document, scored at a fixed 1.15.
            var probe = new HelpTopicRef(doc.Context + "#", doc.Context, "", doc.Title, Array.Empty<string>(), "", "");
            // The snippet lists up to six of the document's topic titles.
            var snippet = string.Join(" · ", doc.Topics.Take(6).Select(t => t.Title));
            yield return new HelpSearchHit(probe, 1.15, snippet, false, doc.Context);
        }
    }

    /// <summary>
    /// Trailing whitespace is trimmed before the ellipsis is appended.
    /// </summary>
    private static string Truncate(string text) =>
        text.Length <= 140 ? text : text[..140].TrimEnd() + "…";
}
