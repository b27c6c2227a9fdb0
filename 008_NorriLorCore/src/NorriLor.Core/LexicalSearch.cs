using System.Text;

namespace NorriLor.Core;

/// <summary>A lexical match: the topic, a score in 0..1 and a short text around the match.</summary>
public sealed record LexicalHit(HelpTopicRef Topic, double Score, string Snippet);

/// <summary>
/// Word search over help topics, tolerant of Danish inflection and typing slips: a query word
/// matches a word of the topic exactly, as its prefix (stem) or within a small edit distance.
/// Title words count more than body words. The score is the mean of the query words' best matches.
/// </summary>
public static class LexicalSearch
{
    private const double TitleWeight = 1.0;
    private const double TextWeight = 0.7;

    public static IReadOnlyList<LexicalHit> Search(IReadOnlyList<HelpTopicRef> topics, string query, int top = 8)
    {
        var queryTokens = Tokenize(query);
        if (queryTokens.Count == 0)
            return Array.Empty<LexicalHit>();

        var hits = new List<LexicalHit>();
        foreach (var topic in topics)
        {
            var titleTokens = Tokenize(topic.Title + " " + string.Join(" ", topic.UiAnchors));
            var textTokens = Tokenize(topic.Text);
            var total = 0.0;
            foreach (var q in queryTokens)
                total += Math.Max(TitleWeight * BestMatch(q, titleTokens), TextWeight * BestMatch(q, textTokens));
            var score = total / queryTokens.Count;
            if (score > 0)
                hits.Add(new LexicalHit(topic, score, Snippet(topic.Text, queryTokens)));
        }

        return hits.OrderByDescending(h => h.Score).ThenBy(h => h.Topic.TopicId, StringComparer.Ordinal).Take(top).ToList();
    }

    /// <summary>Lower-case words (letters and digits) of a text; one-letter words are left out.</summary>
    public static List<string> Tokenize(string? text)
    {
        var tokens = new List<string>();
        if (string.IsNullOrEmpty(text)) return tokens;
        var sb = new StringBuilder();
        void Flush()
        {
            if (sb.Length > 1) tokens.Add(sb.ToString());
            sb.Clear();
        }
        foreach (var ch in text)
        {
            if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
            else Flush();
        }
        Flush();
        return tokens;
    }

    /// <summary>How well a query word matches the best of <paramref name="words"/>: 1 exact,
    /// 0.85 as a stem (prefix either way, at least 3 letters), 0.6 within edit distance 1
    /// (words of 4+ letters) or 2 (8+ letters), else 0.</summary>
    public static double BestMatch(string query, IReadOnlyList<string> words)
    {
        var best = 0.0;
        foreach (var w in words)
        {
            double s;
            if (w == query) return 1.0;
            if (query.Length >= 3 && w.StartsWith(query, StringComparison.Ordinal)
                || w.Length >= 4 && query.StartsWith(w, StringComparison.Ordinal))
                s = 0.85;
            else if (query.Length >= 4 && Math.Abs(w.Length - query.Length) <= 2
                     && EditDistance(query, w, query.Length >= 8 ? 2 : 1) is var d && d <= (query.Length >= 8 ? 2 : 1))
                s = 0.6;
            else
                continue;
            if (s > best) best = s;
        }
        return best;
    }

    /// <summary>Levenshtein distance (with adjacent swaps), stopping early above <paramref name="max"/>.</summary>
    private static int EditDistance(string a, string b, int max)
    {
        var prev2 = new int[b.Length + 1];
        var prev = new int[b.Length + 1];
        var cur = new int[b.Length + 1];
        for (var j = 0; j <= b.Length; j++) prev[j] = j;
        for (var i = 1; i <= a.Length; i++)
        {
            cur[0] = i;
            var rowMin = cur[0];
            for (var j = 1; j <= b.Length; j++)
            {
                var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                var v = Math.Min(Math.Min(prev[j] + 1, cur[j - 1] + 1), prev[j - 1] + cost);
                if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
                    v = Math.Min(v, prev2[j - 2] + 1);
                cur[j] = v;
                rowMin = Math.Min(rowMin, v);
            }
            if (rowMin > max) return max + 1;
            (prev2, prev, cur) = (prev, cur, prev2);
        }
        return prev[b.Length];
    }

    private static string Snippet(string text, IReadOnlyList<string> queryTokens)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        // Headings and code lines are not text to show.
        var plain = string.Join(" ", text.Replace("\r\n", "\n").Split('\n')
            .Where(l => !l.TrimStart().StartsWith('#')).Select(l => l.Trim()).Where(l => l.Length > 0));
        var lower = plain.ToLowerInvariant();
        var at = queryTokens.Select(q => lower.IndexOf(q, StringComparison.Ordinal)).Where(i => i >= 0).DefaultIfEmpty(0).Min();
        var start = Math.Max(0, at - 40);
        if (start > 0)
        {
            var space = plain.IndexOf(' ', start);
            if (space >= 0 && space < at) start = space + 1;
        }
        var length = Math.Min(140, plain.Length - start);
        var snippet = plain.Substring(start, length).Trim();
        return (start > 0 ? "…" : "") + snippet + (start + length < plain.Length ? "…" : "");
    }
}
