using NorriLor.Core;
using LcModel;

namespace SolvaVel.Services;

/// <summary>
/// Hybrid (fuzzy + semantic) retrieval for the advisor's own libraries, shaped exactly like
/// <see cref="LibraryQueryService.RankedNodes"/> so the "Fuzzy" and "Fuzzy + Semantic" modes
/// collect on the same rows. That function filters by fuzzy string match; this one asks the
/// collection index instead, and a normalized-score cutoff picks the rows to collect. The row
/// set is restricted to the collections' members, so a match that maps to no node of the
/// queried collections is dropped.
/// </summary>
public static class HybridRowFilter
{
    /// <summary>One ranked-nodes pass for one collection (the advisor's library).</summary>
    public static async Task<List<LcNode>> RankedNodesAsync(CollectionSearchService service,
        LibrarySearchCollection collection, string query, int top = 60, double normalizedCutoff = 0.45)
    {
        var hits = await service.SearchAsync(collection.Id, query, top);
        return Cut(hits, [collection], normalizedCutoff);
    }

    /// <summary>
    /// The same ranking, streamed as it settles: every update of the collection's search
    /// stream is cut and passed on, ending with the update marked
    /// <see cref="CollectionSearchUpdate.Final"/>.
    /// </summary>
    public static IAsyncEnumerable<HybridRowUpdate> RankedNodesStreamAsync(CollectionSearchService service,
        LibrarySearchCollection collection, string query, CancellationToken ct = default,
        int top = 60, double normalizedCutoff = 0.45)
        => RankedNodesStreamAsync(service, [collection], query, ct, top, normalizedCutoff);

    /// <summary>Ranked nodes across several collections the same way — one stream per
    /// collection, hits merged by score before the cut.</summary>
    public static async IAsyncEnumerable<HybridRowUpdate> RankedNodesStreamAsync(
        CollectionSearchService service, IReadOnlyList<LibrarySearchCollection> collections,
        string query, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default,
        int top = 60, double normalizedCutoff = 0.45)
    {
        if (collections.Count == 0) yield break;
        // streams[i] belongs to collections[i + 1]; the first collection is read separately below.
        var streams = collections.Skip(1).Select(c => service.SearchStreamAsync(c.Id, query, top, ct).GetAsyncEnumerator(ct)).ToList();
        try
        {
            // The first pass of every other collection, one after another.
            var accum = new List<CollectionHit>(); var done = new bool[streams.Count];
            for (var i = 0; i < streams.Count; i++)
            {
                if (await streams[i].MoveNextAsync()) { accum.AddRange(streams[i].Current.Hits); done[i] = streams[i].Current.Final; }
                else done[i] = true;
            }
            // Then the first collection's own stream; the others are drained once it settles.
            await using var first = service.SearchStreamAsync(collections[0].Id, query, top, ct).GetAsyncEnumerator(default);
            while (await first.MoveNextAsync())
            {
                var last = first.Current;
                if (last.Final)
                {
                    // This collection's own pass settled while others may still be
                    // embedding: emit the rows known so far under a pending flag first;
                    // the fused pass follows once every queried collection has settled.
                    var othersPending = false;
                    // The pending update is sent only when an unfinished collection is still
                    // indexing; otherwise the drain follows directly.
                    for (var i = 0; i < streams.Count; i++)
                        if (!done[i] && service.IsIndexing(collections[i + 1].Id)) othersPending = true;
                    if (othersPending)
                    {
                        var pendingHits = accum.Count == 0
                            ? last.Hits
                            : last.Hits.Concat(accum).OrderByDescending(h => h.Score).ToList();
                        yield return new HybridRowUpdate(Cut(pendingHits, collections, normalizedCutoff),
                            last.Semantic, false, OwnLibrariesPending: true);
                    }
                    var acc = new List<CollectionHit>();
                    for (var i = 0; i < streams.Count; i++)
                    {
                        var t = streams[i].Current;   // the first pass, already awaited
                        // Only the last update of each other stream counts, because its hits
                        // replace the earlier passes rather than adding to them.
                        while (!done[i] && await streams[i].MoveNextAsync())
                        {
                            t = streams[i].Current;
                            done[i] = t.Final;
                        }
                        // Marked done so a later settled pass does not drain this stream again.
                        done[i] = true;
                        // The null check covers a stream that produced no update.
                        if (t != null) acc.AddRange(t.Hits);
                    }
                    // From here the first-pass hits give way to the settled hits of the other
                    // collections.
                    accum = acc;
                }
                // The merge is re-sorted for that reason. A lone first-collection list is passed
                // on as delivered.
                var hits = accum.Count == 0 ? last.Hits : last.Hits.Concat(accum).OrderByDescending(h => h.Score).ToList();
                yield return new HybridRowUpdate(Cut(hits, collections, normalizedCutoff),
                    last.Semantic, last.Final);
            }
        }
        finally { foreach (var s in streams) await s.DisposeAsync(); }
    }

    /// <summary>
    /// Expects hits sorted best first, because the range is read from the two ends.
    /// </summary>
    private static List<LcNode> Cut(IReadOnlyList<CollectionHit> hits, IReadOnlyList<LibrarySearchCollection> collections, double normalizedCutoff)
    {
        // An empty hit list returns no rows, which also keeps hits[0] from failing.
        if (hits.Count == 0) return [];
        var best = hits[0].Score;
        var fused = best - hits[^1].Score;   // 0 when every hit scores the same
        // Normalized so the cutoff means the same thing whatever the absolute scores:
        // 1.0 = best observed, 0.0 = weakest brought.
        var floor = fused < 1e-6 ? hits[^1].Score : hits[^1].Score + fused * normalizedCutoff;
        // Hits whose collection was not queried, or whose item has no node, are dropped.
        return hits.Where(h => h.Score >= floor)
            .Select(h => collections.FirstOrDefault(c => c.Id == h.CollectionId)?.NodeFor(h.ItemId))
            .OfType<LcNode>().ToList();
    }
}

public sealed record HybridRowUpdate(List<LcNode> Nodes, bool Semantic, bool Final,
    bool OwnLibrariesPending = false);
