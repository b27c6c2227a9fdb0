using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace NorriLor.Core;

/// <summary>
/// Reads a help page (<c>&lt;context&gt;.md</c>): an optional frontmatter block between
/// <c>---</c> lines, an optional <c># Title</c>, the intro, and one section per <c>##</c>
/// heading. A heading may carry its anchor as <c>## Title {#anchor}</c>; without it the
/// anchor is the slug of the title. A section's first line may list the UI anchors
/// (help anchor ids in the app) it explains: <c>ui: id1, id2</c>.
/// </summary>
public static partial class HelpDocumentParser
{
    /// <summary>A context id as used for file names and lookups: trimmed, lower-case,
    /// without leading/trailing '/', with '/' (and '\') turned into '-' and no ".md".</summary>
    public static string NormalizeContext(string context)
    {
        var c = (context ?? "").Trim().Trim('/', '\\').ToLowerInvariant();
        if (c.EndsWith(".md", StringComparison.Ordinal)) c = c[..^3];
        return c.Replace('/', '-').Replace('\\', '-');
    }

    /// <summary>An anchor/slug from a title: lower-case, æ/ø/å as ae/oe/aa, other accents
    /// dropped, anything but letters and digits turned into single '-'.</summary>
    public static string Slugify(string text)
    {
        var lower = (text ?? "").Trim().ToLowerInvariant()
            .Replace("æ", "ae").Replace("ø", "oe").Replace("å", "aa");
        var sb = new StringBuilder(lower.Length);
        var dash = false;
        foreach (var ch in lower.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            if (ch is >= 'a' and <= 'z' or >= '0' and <= '9')
            {
                sb.Append(ch);
                dash = false;
            }
            else if (!dash && sb.Length > 0)
            {
                sb.Append('-');
                dash = true;
            }
        }
        return sb.ToString().TrimEnd('-');
    }

    [GeneratedRegex(@"^(?<hashes>#{1,6})\s+(?<title>.*?)\s*(\{#(?<anchor>[^}\s]+)\})?\s*$")]
    private static partial Regex Heading();

    [GeneratedRegex(@"^\s*ui\s*:\s*(?<list>.*)$", RegexOptions.IgnoreCase)]
    private static partial Regex UiLine();

    public static HelpDocument Parse(string context, string markdown)
    {
        context = NormalizeContext(context);
        var lines = (markdown ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var i = 0;

        var front = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (lines.Length > 0 && lines[0].Trim() == "---")
        {
            var end = Array.FindIndex(lines, 1, l => l.Trim() == "---");
            if (end > 0)
            {
                for (var k = 1; k < end; k++)
                {
                    var colon = lines[k].IndexOf(':');
                    if (colon <= 0 || lines[k].TrimStart().StartsWith('#')) continue;
                    front[lines[k][..colon].Trim()] = Unquote(lines[k][(colon + 1)..].Trim());
                }
                i = end + 1;
            }
        }

        string? title = front.TryGetValue("title", out var t) && t.Length > 0 ? t : null;
        var intro = new List<string>();
        var sections = new List<HelpSection>();
        string? secTitle = null, secAnchor = null;
        var explicitAnchor = false;
        var secLines = new List<string>();
        var fence = false;

        void Flush()
        {
            if (secTitle is null) return;
            var ui = new List<string>();
            // The first line below the heading may list the UI anchors.
            var first = secLines.FindIndex(1, l => l.Trim().Length > 0);
            if (first > 0 && UiLine().Match(secLines[first]) is { Success: true } m)
            {
                ui.AddRange(m.Groups["list"].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(a => a.ToLowerInvariant()));
                secLines.RemoveAt(first);
            }
            var anchor = secAnchor ?? Slugify(secTitle);
            if (anchor.Length == 0) anchor = "section-" + (sections.Count + 1);
            sections.Add(new HelpSection(anchor, secTitle, string.Join('\n', secLines).Trim(), ui, 2, explicitAnchor));
        }

        for (; i < lines.Length; i++)
        {
            var line = lines[i];
            if (line.TrimStart().StartsWith("```", StringComparison.Ordinal)) fence = !fence;
            var h = fence ? null : Heading().Match(line);
            if (h is { Success: true } && h.Groups["hashes"].Length == 2)
            {
                Flush();
                secTitle = h.Groups["title"].Value.Trim();
                secAnchor = h.Groups["anchor"].Success ? h.Groups["anchor"].Value.Trim().ToLowerInvariant() : null;
                explicitAnchor = secAnchor is not null;
                secLines = new List<string> { line };
                continue;
            }
            if (h is { Success: true } && h.Groups["hashes"].Length == 1 && secTitle is null && title is null)
            {
                title = h.Groups["title"].Value.Trim();
                continue;
            }
            if (secTitle is null) intro.Add(line);
            else secLines.Add(line);
        }
        Flush();

        return new HelpDocument(context, title ?? context, front, string.Join('\n', intro).Trim(), sections);
    }

    private static string Unquote(string value) =>
        value.Length >= 2 && (value[0] == '"' && value[^1] == '"' || value[0] == '\'' && value[^1] == '\'')
            ? value[1..^1]
            : value;
}
