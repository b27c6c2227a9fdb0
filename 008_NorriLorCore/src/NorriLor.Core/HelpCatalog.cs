namespace NorriLor.Core;

public sealed record HelpDocRef(
    string Context,
    string Title,
    IReadOnlyList<HelpTopicRef> Topics,
    bool NoSearch = false,
    bool IsGuide = false);

public sealed class HelpCatalog
{
    public required IReadOnlyList<HelpDocRef> Documents { get; init; }

    public required IReadOnlyList<HelpTopicRef> Faq { get; init; }

    /// <summary>ui-anchor (lower-cased) → every topic that anchors it (usually 1).</summary>
    public required IReadOnlyDictionary<string, IReadOnlyList<HelpTopicRef>> AnchorMap { get; init; }

    /// <summary>Resolve a ui-anchor to a concrete topic, preferring one in
    /// <paramref name="preferContext"/> when several docs anchor it.</summary>
    public HelpTopicRef? TopicForUiAnchor(string uiAnchor, string? preferContext = null)
    {
        // Trims and lower-cases the anchor to match the map's lower-cased keys; an empty list
        // counts as no match, which keeps list[0] below in range.
        if (!AnchorMap.TryGetValue(uiAnchor.Trim().ToLowerInvariant(), out var list) || list.Count == 0)
            return null;
        if (!string.IsNullOrEmpty(preferContext))
        {
            var prefer = preferContext.ToLowerInvariant();
            var hit = list.FirstOrDefault(t => t.Context == prefer);
            if (hit is not null)
                return hit;
        }
        // With no preference, or no topic in that context, the first-listed topic wins.
        return list[0];
    }
}
