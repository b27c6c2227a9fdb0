/*
 * Stores embedding vectors as signed bytes with one scale per vector, and ranks help topics
 * against a query vector. Quantize scales each vector to unit length and maps it onto -127..127.
 * VectorIndex pairs a JSON manifest with a flat byte buffer that holds Dims bytes per chunk in
 * manifest order. Search scores each chunk with Dot and keeps the best score per topic.
 */
using System.Runtime.InteropServices;

namespace NorriLor.Core;

public static class VectorMath
{
    public static (sbyte[] Quantized, float Scale) Quantize(float[] vector)
    {
        var norm = MathF.Sqrt(vector.Sum(v => v * v));
        // A zero vector keeps its values instead of being divided by zero.
        if (norm <= float.Epsilon) norm = 1f;

        float max = 0;
        var normalized = new float[vector.Length];
        for (var i = 0; i < vector.Length; i++)
        {
            normalized[i] = vector[i] / norm;
            max = MathF.Max(max, MathF.Abs(normalized[i]));
        }

        // The largest component maps to 127: for [3,4] the unit vector is [0.6,0.8], the scale is
        // 0.8/127, and the result is [95,127].
        var scale = max <= float.Epsilon ? 1 : max / 127f;
        var quantized = new sbyte[vector.Length];
        for (var i = 0; i < vector.Length; i++)
            quantized[i] = (sbyte)Math.Clamp(MathF.Round(normalized[i] / scale), -127, 127);
        return (quantized, scale);
    }

    public static float Dot(ReadOnlySpan<sbyte> quantized, float scale, ReadOnlySpan<float> normalizedQuery)
    {
        var dot = 0f;
        for (var i = 0; i < quantized.Length; i++)
            dot += quantized[i] * normalizedQuery[i];
        // With a unit-length query this approximates cosine similarity, since each quantized value
        // times the scale recovers the unit vector's component.
        return dot * scale;
    }

    public static float[] Normalize(float[] vector)
    {
        var norm = MathF.Sqrt(vector.Sum(v => v * v));
        // A zero vector is returned as the same array, not as a copy.
        if (norm <= float.Epsilon) return vector;
        var result = new float[vector.Length];
        for (var i = 0; i < vector.Length; i++)
            result[i] = vector[i] / norm;
        return result;
    }
}

public sealed class VectorIndex
{
    private readonly VectorIndexFile _manifest;
    private readonly byte[] _vectors;

    public VectorIndex(VectorIndexFile manifest, byte[] vectors)
    {
        _manifest = manifest;
        _vectors = vectors;
    }

    public string Model => _manifest.Model;
    public int Dims => _manifest.Dims;
    public int Count => _manifest.Chunks.Count;

    public static async Task<VectorIndex?> LoadAsync(IHelpContentSource source, CancellationToken ct = default)
    {
        var json = await source.ReadTextAsync("help.index.json", ct).ConfigureAwait(false);
        var manifest = json is null ? null : VectorIndexFile.FromJson(json);
        if (manifest is null || manifest.Dims <= 0 || manifest.Chunks.Count == 0) return null;
        var bin = await source.ReadBytesAsync("help.index.bin", ct).ConfigureAwait(false);
        // The buffer must hold at least Count times Dims bytes so that every chunk slice taken in
        // Search stays in range.
        return bin is null || bin.Length < manifest.Chunks.Count * manifest.Dims ? null : new VectorIndex(manifest, bin);
    }

    public IReadOnlyList<(string TopicId, float Score)> Search(float[] queryVector, int top = 8)
    {
        // The query needs at least Dims components, because Dot reads one query value per stored
        // byte.
        var query = VectorMath.Normalize(queryVector);
        var best = new Dictionary<string, float>();
        var bytes = _vectors.AsSpan();
        for (var i = 0; i < _manifest.Chunks.Count; i++)
        {
            var chunk = _manifest.Chunks[i];
            var slice = bytes.Slice(i * _manifest.Dims, _manifest.Dims);
            var score = VectorMath.Dot(
                MemoryMarshal.Cast<byte, sbyte>(slice),
                chunk.Scale,
                query);
            // Several chunks can share one topic, so only the highest chunk score per topic is
            // kept and each topic appears once in the result.
            var topicId = VectorIndexFile.TopicIdOf(chunk.Id);
            if (!best.TryGetValue(topicId, out var previous) || score > previous)
                best[topicId] = score;
        }

        return best.OrderByDescending(pair => pair.Value)
            .Take(top).Select(pair => (pair.Key, pair.Value)).ToList();
    }
}
