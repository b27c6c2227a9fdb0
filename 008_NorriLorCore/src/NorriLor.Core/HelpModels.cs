namespace NorriLor.Core;

/// <summary>Ett parsat avsnitt. UiAnchors = anchors som fönstren anropar
/// som context. Level = rubrikdjupet. ExplicitAnchor = anchorn stod
/// uttryckligen skriven.</summary>
public sealed record HelpSection(
    string Anchor, string Title, string Markdown,
    IReadOnlyList<string> UiAnchors, int Level = 2, bool ExplicitAnchor = true);

/// <summary>En parsad hjälpsida med sin frontmatter.</summary>
public sealed record HelpDocument(
    string Context, string Title,
    IReadOnlyDictionary<string, string> FrontMatter,
    string Intro, IReadOnlyList<HelpSection> Sections) {
    /// <summary>Sidan ska inte ingå i sökningen (frontmatter <c>search: false</c>,
    /// <c>nosearch: true</c> eller <c>no-search: true</c>).</summary>
    public bool NoSearch =>
        IsFalse(FrontMatter.GetValueOrDefault("search"))
        || IsTrue(FrontMatter.GetValueOrDefault("nosearch"))
        || IsTrue(FrontMatter.GetValueOrDefault("no-search"));

    /// <summary>Sidan är en guide (frontmatter <c>type: guide</c>).</summary>
    public bool IsGuide =>
        string.Equals(FrontMatter.GetValueOrDefault("type")?.Trim(), "guide", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Trimmed and case-insensitive. An absent key or any value outside this list is not false, so
    /// "search: maybe" keeps the page searchable.
    /// </summary>
    private static bool IsFalse(string? value)
        => value is not null
           && value.Trim().ToLowerInvariant() is "false" or "no" or "nej" or "0";

    /// <summary>
    /// An absent key or any value outside this list counts as not true.
    /// </summary>
    private static bool IsTrue(string? value)
        => value is not null
           && value.Trim().ToLowerInvariant() is "true" or "yes" or "ja" or "1";

    /// <summary>Anchor-matchning, alltid gemener: avsnittets anchor i första
    /// hand, därefter avsnittets UiAnchors.</summary>
    public HelpSection? FindSection(string anchor) {
        // An Anchor match in any section beats a UiAnchors match. Stored anchors are compared
        // as-is, so they must already be lowercase to match.
        string key = anchor.Trim().ToLowerInvariant();
        return Sections.FirstOrDefault(s => s.Anchor == key)
               ?? Sections.FirstOrDefault(s => s.UiAnchors.Contains(key));
    }
}
