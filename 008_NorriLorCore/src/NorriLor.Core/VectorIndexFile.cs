using System.Text.Json;

namespace NorriLor.Core;

/// <summary>
/// The manifest of a vector index (<c>help.index.json</c>, next to <c>help.index.bin</c>):
/// the embedding model and dimension, and one chunk per row of int8 vectors in the .bin
/// (Count × Dims bytes), each with its quantisation scale. A chunk id is the topic id,
/// optionally followed by <c>/n</c> when a topic is split in several chunks.
/// </summary>
public sealed class VectorIndexFile
{
    public string Model { get; set; } = "";
    public int Dims { get; set; }
    /// <summary>What the vectors were made from (content fingerprint); empty when not tracked.</summary>
    public string Fingerprint { get; set; } = "";
    public List<Chunk> Chunks { get; set; } = new();

    public sealed class Chunk
    {
        public string Id { get; set; } = "";
        public float Scale { get; set; }
    }

    /// <summary>The topic (or item) a chunk belongs to: the chunk id without its <c>/n</c> suffix.</summary>
    public static string TopicIdOf(string chunkId)
    {
        var slash = chunkId.LastIndexOf('/');
        return slash < 0 ? chunkId : chunkId[..slash];
    }

    public static VectorIndexFile? FromJson(string json)
    {
        try
        {
            var file = JsonSerializer.Deserialize<VectorIndexFile>(json, HelpTreeFile.Json);
            if (file is not null) file.Chunks ??= new();
            return file;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public string ToJson() => JsonSerializer.Serialize(this, HelpTreeFile.Json);
}
