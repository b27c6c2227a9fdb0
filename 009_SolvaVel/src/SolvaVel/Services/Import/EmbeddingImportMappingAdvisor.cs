using System.Collections.Concurrent;
using NorriLor.Core;
using SpreadsheetIO.Import;

namespace SolvaVel.Services.Import;

/// <summary>
/// Semantic <see cref="IImportMappingAdvisor"/> backed by sentence embeddings. Each column header
/// is embedded and scored against the embedded description of every requested target; the raw
/// cosine is mapped linearly to a confidence, floored at <see cref="CosineFloor"/> and saturating
/// at <see cref="CosineFloor"/> + <see cref="CosineSpan"/> (see <see cref="Calibrate"/>).
/// </summary>
public sealed class EmbeddingImportMappingAdvisor : IImportMappingAdvisor
{
    /// <summary>
    /// Below this a cosine yields no suggestion.
    /// </summary>
    public const double CosineFloor = 0.35;

    /// <summary>
    /// Cosine range above the floor that maps to full strength.
    /// </summary>
    public const double CosineSpan = 0.75 - CosineFloor;

    /// <summary>
    /// Target-side vectors, computed once per model. They embed <see cref="ImportSynonyms.Description"/>
    /// rather than the bare target identifier.
    ///
    /// Keyed per model because vectors from different models are not comparable, so the space and
    /// the vectors in it must travel together. The <see cref="Lazy{T}"/> makes concurrent callers
    /// wait on the task in flight rather than starting a second one for the same model.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<Task<TargetVectors>>> TargetCache = new();

    private readonly IEmbeddingProvider _provider;

    public EmbeddingImportMappingAdvisor(IEmbeddingProvider provider) => _provider = provider;

    public string Name => "embedding";

    /// <summary>
    /// Full weight: the calibrated output already encodes how much it trusts a match.
    /// </summary>
    public double Weight => 1.0;

    public bool IsAvailable => true;

    /// <summary>Calibrated signal of a raw cosine. Exposed so the threshold stays a testable fact.</summary>
    public static double Calibrate(double cosine) =>
        Math.Clamp((cosine - CosineFloor) / CosineSpan, 0d, 1d);

    public async Task<IReadOnlyList<ColumnSuggestion>> SuggestAsync(
        ImportAdviceRequest request, CancellationToken ct)
    {
        var columns = request.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Header)).ToList();
        if (columns.Count == 0) return Array.Empty<ColumnSuggestion>();

        var model = _provider.Model;
        var lazy = TargetCache
            .GetOrAdd(model, _ => new Lazy<Task<TargetVectors>>(() => EmbedTargetsAsync(request.Targets)));
        TargetVectors targets;
        try
        {
            targets = await lazy.Value;
        }
        catch
        {
            TargetCache.TryRemove(new KeyValuePair<string, Lazy<Task<TargetVectors>>>(model, lazy));
            throw;
        }
        var vectors = await _provider.EmbedAsync(columns.Select(c => c.Header.Trim()).ToList(), ct);

        var result = new List<ColumnSuggestion>(columns.Count);
        for (int c = 0; c < columns.Count; c++)
        {
            var scores = new List<TargetScore>();
            for (int t = 0; t < targets.Targets.Length; t++)
            {
                if (!request.Targets.Contains(targets.Targets[t])) continue;
                double cosine = Dot(vectors[c], targets.Vectors[t]);
                double score = Calibrate(cosine);
                if (score <= 0) continue;
                scores.Add(new TargetScore(targets.Targets[t], Math.Round(score, 3),
                    new MappingReason(ReasonKind.Semantic, targets.Targets[t].ToString(),
                        (int)Math.Round(cosine * 100))));
            }
            result.Add(new ColumnSuggestion(columns[c].Index,
                scores.OrderByDescending(s => s.Score).ToList()));
        }
        return result;
    }

    /// <summary>
    /// Embeds every target's description once. The order is
    /// <see cref="ImportSynonyms.Description"/>'s iteration order, and <see cref="TargetVectors"/>
    /// carries its own array so no caller ever indexes a target list that was not the one embedded.
    /// </summary>
    private async Task<TargetVectors> EmbedTargetsAsync(IReadOnlyList<ImportTarget> requested)
    {
        var targets = ImportSynonyms.Description.Keys.ToArray();
        var vectors = await _provider.EmbedAsync(
            targets.Select(t => ImportSynonyms.Description[t]).ToList(), CancellationToken.None);
        return new TargetVectors(targets, vectors);
    }

    private static double Dot(float[] a, float[] b)
    {
        int len = Math.Min(a.Length, b.Length);
        double sum = 0;
        for (int i = 0; i < len; i++) sum += a[i] * b[i];
        return sum;
    }

    /// <summary>The exact space a vector set was embedded in - see <see cref="TargetCache"/>.</summary>
    private sealed record TargetVectors(ImportTarget[] Targets, float[][] Vectors);
}
