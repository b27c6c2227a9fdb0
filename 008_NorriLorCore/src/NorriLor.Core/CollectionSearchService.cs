using System.Runtime.InteropServices;

namespace NorriLor.Core;

/// <summary>One found item of a collection; higher scores are better.</summary>
public sealed record CollectionHit(string CollectionId, string ItemId, double Score);

/// <summary>One pass of a streamed search: the hits so far (best first), whether semantic
/// scores are in them, and whether this is the last pass.</summary>
public sealed record CollectionSearchUpdate(IReadOnlyList<CollectionHit> Hits, bool Semantic, bool Final);

/// <summary>How far the embedding index of a collection has come (texts embedded of all).</summary>
public sealed record CollectionIndexProgress(int Done, int Total);

/// <summary>
/// Search over the app's own collections (<see cref="ISearchCollection"/>, e.g. library rows).
/// <para>
/// Word search works at once on registration: each query word is matched (exactly, as a stem
/// or with a typing slip, see <see cref="LexicalSearch.BestMatch"/>) against each field, and the
/// best field counts with its <see cref="SearchFieldSpec.Weight"/>.
/// </para>
/// <para>
/// With embedding providers (one for queries, one for the items' texts) every registered
/// collection also gets an embedding index, built in the background (<see cref="IsIndexing"/>,
/// <see cref="GetIndexProgress"/>) and, when an index folder is given, kept there as
/// <c>&lt;collection id&gt;.index.json</c> + <c>.index.bin</c> (int8) for the next start as long as
/// the model and the collection's fingerprint are unchanged. Once ready
/// (<see cref="SemanticReady"/>) the cosine scores join the lexical ones: lexical 0.35 + cosine 0.65.
/// </para>
/// </summary>
public sealed class CollectionSearchService
{
    private const double LexicalWeight = 0.35;
    private const double SemanticWeight = 0.65;
    private const double MinCosine = 0.25;
    private const int BatchSize = 32;

    private readonly IEmbeddingProvider? _query;
    private readonly IEmbeddingProvider? _passage;
    private readonly string? _indexDir;
    private readonly object _gate = new();
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);

    public CollectionSearchService(IEmbeddingProvider? queryEmbeddings, IEmbeddingProvider? passageEmbeddings, string? indexDir)
    {
        _query = queryEmbeddings ?? passageEmbeddings;
        _passage = passageEmbeddings ?? queryEmbeddings;
        _indexDir = indexDir;
    }

    /// <summary>An embedding model is configured, so semantic search is possible.</summary>
    public bool SemanticAvailable => _query is not null && _passage is not null;

    /// <summary>
    /// Add a collection, or replace one with the same id. A collection whose fingerprint is
    /// unchanged keeps its items and index; otherwise its items are read now and its index rebuilt.
    /// </summary>
    public void Register(ISearchCollection collection)
    {
        var fingerprint = collection.Fingerprint;
        lock (_gate)
        {
            if (_entries.TryGetValue(collection.Id, out var same) && same.Fingerprint == fingerprint)
            {
                same.Collection = collection;
                return;
            }
        }

        var entry = new Entry(collection, fingerprint, collection.GetItems().Select(i => new ItemEntry(i, collection.Fields)).ToList());

        lock (_gate)
        {
            if (_entries.TryGetValue(collection.Id, out var old))
                old.Cancel.Cancel();
            _entries[collection.Id] = entry;
            entry.IndexTask = SemanticAvailable
                ? Task.Run(() => BuildIndexAsync(entry, entry.Cancel.Token))
                : Task.CompletedTask;
        }
    }

    public bool IsIndexing(string collectionId) =>
        Find(collectionId) is { } e && !e.IndexTask.IsCompleted;

    public CollectionIndexProgress? GetIndexProgress(string collectionId) =>
        Find(collectionId) is { } e ? new CollectionIndexProgress(e.Done, e.Total) : null;

    /// <summary>The collection's embedding index is built and used by searches.</summary>
    public bool SemanticReady(string collectionId) => Find(collectionId)?.Index is not null;

    /// <summary>Completes when the collection's index is built (or failed, or there is none to build).</summary>
    public Task WaitForIndexAsync(string collectionId, CancellationToken ct = default) =>
        Find(collectionId) is { } e ? e.IndexTask.WaitAsync(ct) : Task.CompletedTask;

    /// <summary>Load the query model and wait for the indexes of every registered collection.</summary>
    public async Task WarmUpAsync(CancellationToken ct = default)
    {
        if (!SemanticAvailable)
            return;
        await _query!.EmbedAsync(new[] { "opvarmning" }, ct).ConfigureAwait(false);
        Task[] tasks;
        lock (_gate)
            tasks = _entries.Values.Select(e => e.IndexTask).ToArray();
        await Task.WhenAll(tasks).WaitAsync(ct).ConfigureAwait(false);
    }

    /// <summary>The best items for a query, at once: fused with semantic scores when the index is ready, else lexical.</summary>
    public async Task<IReadOnlyList<CollectionHit>> SearchAsync(string collectionId, string query, int top = 20, CancellationToken ct = default)
    {
        if (Find(collectionId) is not { } entry || string.IsNullOrWhiteSpace(query))
            return Array.Empty<CollectionHit>();
        return await SemanticAsync(entry, query, top, ct).ConfigureAwait(false) ?? Lexical(entry, query, top);
    }

    /// <summary>
    /// The lexical hits first; while the collection is still being indexed, the fused hits
    /// follow once the index is ready. The last update is marked <see cref="CollectionSearchUpdate.Final"/>.
    /// </summary>
    public async IAsyncEnumerable<CollectionSearchUpdate> SearchStreamAsync(string collectionId, string query, int top = 20,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        if (Find(collectionId) is not { } entry || string.IsNullOrWhiteSpace(query))
        {
            yield return new CollectionSearchUpdate(Array.Empty<CollectionHit>(), false, true);
            yield break;
        }

        if (SemanticAvailable && entry.Index is null && !entry.IndexTask.IsCompleted)
        {
            yield return new CollectionSearchUpdate(Lexical(entry, query, top), false, false);
            try
            {
                await entry.IndexTask.WaitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // The collection was replaced while indexing: its successor answers next time.
            }
        }

        var fused = await SemanticAsync(entry, query, top, ct).ConfigureAwait(false);
        yield return fused is null
            ? new CollectionSearchUpdate(Lexical(entry, query, top), false, true)
            : new CollectionSearchUpdate(fused, true, true);
    }

    private Entry? Find(string collectionId)
    {
        lock (_gate)
            return _entries.GetValueOrDefault(collectionId);
    }

    // ---- Lexical ------------------------------------------------------------------

    private static List<(ItemEntry Item, double Score)> LexicalScores(Entry entry, string query)
    {
        var queryTokens = LexicalSearch.Tokenize(query);
        var result = new List<(ItemEntry, double)>();
        if (queryTokens.Count == 0)
            return result;
        foreach (var item in entry.Items)
        {
            var best = 0.0;
            foreach (var (weight, tokens) in item.Fields)
            {
                var sum = 0.0;
                foreach (var q in queryTokens)
                    sum += LexicalSearch.BestMatch(q, tokens);
                best = Math.Max(best, weight * sum / queryTokens.Count);
            }
            if (best > 0)
                result.Add((item, best));
        }
        return result;
    }

    private static IReadOnlyList<CollectionHit> Lexical(Entry entry, string query, int top) =>
        Order(LexicalScores(entry, query).Select(p => new CollectionHit(entry.Id, p.Item.Id, p.Score)), top);

    private static List<CollectionHit> Order(IEnumerable<CollectionHit> hits, int top) =>
        hits.OrderByDescending(h => h.Score).ThenBy(h => h.ItemId, StringComparer.Ordinal).Take(top).ToList();

    // ---- Semantic -----------------------------------------------------------------

    /// <summary>Fused hits, or null when there is no index or the query cannot be embedded.</summary>
    private async Task<IReadOnlyList<CollectionHit>?> SemanticAsync(Entry entry, string query, int top, CancellationToken ct)
    {
        var index = entry.Index;
        if (index is null || _query is null)
            return null;

        float[] q;
        try
        {
            q = VectorMath.Normalize((await _query.EmbedAsync(new[] { query }, ct).ConfigureAwait(false))[0]);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return null; // model unavailable: lexical only
        }
        if (q.Length != index.Dims)
            return null;

        var cosines = new Dictionary<string, double>(StringComparer.Ordinal);
        var bytes = index.Vectors.AsSpan();
        for (var i = 0; i < index.ItemIds.Length; i++)
        {
            var cos = VectorMath.Dot(MemoryMarshal.Cast<byte, sbyte>(bytes.Slice(i * index.Dims, index.Dims)), index.Scales[i], q);
            var id = index.ItemIds[i];
            if (!cosines.TryGetValue(id, out var previous) || cos > previous)
                cosines[id] = cos;
        }

        var scores = LexicalScores(entry, query).ToDictionary(p => p.Item.Id, p => p.Score, StringComparer.Ordinal);
        foreach (var (id, cos) in cosines.Where(p => p.Value >= MinCosine).OrderByDescending(p => p.Value).Take(top))
            scores.TryAdd(id, 0.0);

        return Order(scores.Select(p => new CollectionHit(entry.Id, p.Key,
            LexicalWeight * p.Value + SemanticWeight * Math.Max(0.0, cosines.GetValueOrDefault(p.Key)))), top);
    }

    private async Task BuildIndexAsync(Entry entry, CancellationToken ct)
    {
        try
        {
            var chunks = entry.Items
                .SelectMany(i => i.EmbedTexts.Where(t => !string.IsNullOrWhiteSpace(t.Value))
                    .Select(t => (Id: i.Id + "/" + t.Key, Text: t.Value.Trim())))
                .ToList();

            var loaded = await TryLoadAsync(entry, chunks.Count, ct).ConfigureAwait(false);
            if (loaded is not null)
            {
                entry.Total = entry.Done = chunks.Count;
                entry.Index = loaded;
                return;
            }

            // Equal texts (common in libraries) are embedded once.
            var distinct = chunks.Select(c => c.Text).Distinct(StringComparer.Ordinal).ToList();
            entry.Total = distinct.Count;
            var vectors = new Dictionary<string, (sbyte[] Quantized, float Scale)>(StringComparer.Ordinal);
            for (var start = 0; start < distinct.Count; start += BatchSize)
            {
                ct.ThrowIfCancellationRequested();
                var batch = distinct.GetRange(start, Math.Min(BatchSize, distinct.Count - start));
                var embedded = await _passage!.EmbedAsync(batch, ct).ConfigureAwait(false);
                for (var i = 0; i < batch.Count; i++)
                    vectors[batch[i]] = VectorMath.Quantize(embedded[i]);
                entry.Done = start + batch.Count;
            }

            var dims = vectors.Count == 0 ? 0 : vectors.First().Value.Quantized.Length;
            var bin = new byte[chunks.Count * dims];
            var manifest = new VectorIndexFile { Model = _passage!.Model, Dims = dims, Fingerprint = entry.Fingerprint };
            for (var i = 0; i < chunks.Count; i++)
            {
                var (quantized, scale) = vectors[chunks[i].Text];
                MemoryMarshal.AsBytes(quantized.AsSpan()).CopyTo(bin.AsSpan(i * dims));
                manifest.Chunks.Add(new VectorIndexFile.Chunk { Id = chunks[i].Id, Scale = scale });
            }

            entry.Index = ToIndex(manifest, bin);
            await TrySaveAsync(entry.Id, manifest, bin, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Replaced by a newer registration of the collection.
        }
        catch
        {
            // No index: the collection stays lexical (SemanticReady stays false).
        }
    }

    private static IndexData ToIndex(VectorIndexFile manifest, byte[] bin) => new(
        manifest.Dims,
        manifest.Chunks.Select(c => VectorIndexFile.TopicIdOf(c.Id)).ToArray(),
        manifest.Chunks.Select(c => c.Scale).ToArray(),
        bin);

    private string? PathFor(string collectionId, string suffix)
    {
        if (_indexDir is null)
            return null;
        var name = string.Concat(collectionId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        return Path.Combine(_indexDir, name + suffix);
    }

    private async Task<IndexData?> TryLoadAsync(Entry entry, int chunkCount, CancellationToken ct)
    {
        var json = PathFor(entry.Id, ".index.json");
        var bin = PathFor(entry.Id, ".index.bin");
        if (json is null || bin is null || !File.Exists(json) || !File.Exists(bin))
            return null;
        try
        {
            var manifest = VectorIndexFile.FromJson(await File.ReadAllTextAsync(json, ct).ConfigureAwait(false));
            if (manifest is null || manifest.Model != _passage!.Model || manifest.Fingerprint != entry.Fingerprint
                || manifest.Chunks.Count != chunkCount || manifest.Dims <= 0)
                return null;
            var bytes = await File.ReadAllBytesAsync(bin, ct).ConfigureAwait(false);
            return bytes.Length != chunkCount * manifest.Dims ? null : ToIndex(manifest, bytes);
        }
        catch (IOException)
        {
            return null;
        }
    }

    private async Task TrySaveAsync(string collectionId, VectorIndexFile manifest, byte[] bin, CancellationToken ct)
    {
        var json = PathFor(collectionId, ".index.json");
        var binPath = PathFor(collectionId, ".index.bin");
        if (json is null || binPath is null)
            return;
        try
        {
            Directory.CreateDirectory(_indexDir!);
            await File.WriteAllBytesAsync(binPath, bin, ct).ConfigureAwait(false);
            await File.WriteAllTextAsync(json, manifest.ToJson(), ct).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // A cache that cannot be written is rebuilt next time.
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private sealed record IndexData(int Dims, string[] ItemIds, float[] Scales, byte[] Vectors);

    private sealed class ItemEntry
    {
        public ItemEntry(SearchableItem item, IReadOnlyList<SearchFieldSpec> fields)
        {
            Id = item.Id;
            EmbedTexts = item.EmbedTexts;
            Fields = fields
                .Select(f => (f.Weight, LexicalSearch.Tokenize(item.Fields.GetValueOrDefault(f.Name))))
                .Where(f => f.Item2.Count > 0)
                .ToList();
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, string> EmbedTexts { get; }
        public List<(double Weight, List<string> Tokens)> Fields { get; }
    }

    private sealed class Entry
    {
        public Entry(ISearchCollection collection, string fingerprint, List<ItemEntry> items)
        {
            Collection = collection;
            Id = collection.Id;
            Fingerprint = fingerprint;
            Items = items;
        }

        public string Id { get; }
        public ISearchCollection Collection { get; set; }
        public string Fingerprint { get; }
        public List<ItemEntry> Items { get; }
        public CancellationTokenSource Cancel { get; } = new();
        public Task IndexTask { get; set; } = Task.CompletedTask;
        public volatile IndexData? Index;
        public volatile int Done;
        public volatile int Total;
    }
}
