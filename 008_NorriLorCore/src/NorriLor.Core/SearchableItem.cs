namespace NorriLor.Core;

/// <summary>A searchable field of a collection and how much a match in it counts (0..1).</summary>
public sealed record SearchFieldSpec(string Name, double Weight);

/// <summary>
/// One item of an <see cref="ISearchCollection"/>: its id within the collection, its title,
/// the texts of its fields (by <see cref="SearchFieldSpec.Name"/>) for word search, and the
/// texts to embed for semantic search (by field; blank texts are skipped).
/// </summary>
public sealed record SearchableItem(
    string Id,
    string Title,
    IReadOnlyDictionary<string, string> Fields,
    IReadOnlyDictionary<string, string> EmbedTexts);
