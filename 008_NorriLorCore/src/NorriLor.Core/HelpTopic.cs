namespace NorriLor.Core;

/// <summary>Topic-id för hjälpavsnitt.</summary>
public static class HelpTopicId {
    /// <summary>Normalform: <c>context#anchor</c>, alla gemener.</summary>
    public static string Make(string context, string anchor) =>
        context.ToLowerInvariant() + "#" + anchor.ToLowerInvariant();

    /// <summary>Delar ett topicId i context/anchor; <c>false</c> vid fel format.</summary>
    public static bool TryParse(string topicId, out string context, out string anchor) {
        // The outs are set first so they are empty on every false return.
        context = anchor = string.Empty;
        if (string.IsNullOrWhiteSpace(topicId)) return false;
        int hash = topicId.IndexOf('#');
        // Rejects '#' as the first or last character. Only the first '#' splits, so "a#b#c" gives
        // the anchor "b#c".
        if (hash <= 0 || hash == topicId.Length - 1) return false;
        context = topicId[..hash].Trim().ToLowerInvariant();
        anchor = topicId[(hash + 1)..].Trim().ToLowerInvariant();
        // Halves that trim to empty, as in " #x", still fail.
        return context.Length > 0 && anchor.Length > 0;
    }
}

/// <summary>Referens till ett avsnitt: <c>TopicId</c> som normalform,
/// <c>Context</c>/<c>Anchor</c>/<c>Title</c>, <c>UiAnchors</c> som entry points,
/// samt valfri <c>Text</c> och <c>Hash</c>.</summary>
public sealed record HelpTopicRef(
    string TopicId,
    string Context,
    string Anchor,
    string Title,
    IReadOnlyList<string> UiAnchors,
    string Text = "",
    string Hash = "");
