using LcModel;

namespace SolvaVel.Services;

/// <summary>
/// URL conventions for in-project navigation. Alternatives, alternative groups and rows are addressed by
/// a stable short key derived from their GUID - projects usually carry no Tags, and a positional index would
/// shift whenever a row is inserted or deleted, silently retargeting links and bookmarks.
///
/// Keyspace: a 5-character string over the 62 alphanumerics covers ~916M, so collisions are rare but not
/// negligible. Resolvers therefore check Guid.TryParse first and only treat the
/// token as a GUID when it parses to a well-formed, non-empty identity; anything else goes through the 5-char
/// encoder. The serialized-empty zero GUID is rejected outright - persisted <c>uuid="00000000-..."</c> identities
/// are not keys (see LcNode.EnsureIdentity). A live collision simply shadows one node as unreachable.
///
/// Reports sit outside the physics tree (LcProject.Reports is a sibling of Versions), hence the fixed
/// <see cref="Reports"/> segment ahead of their key.
/// </summary>
public static class ProjectRoutes
{
    public const string Alternatives = "alternatives";

    /// <summary>Segment introducing reports in a URL path (sibling of <see cref="Alternatives"/>).</summary>
    public const string Reports = "rapporter";

    private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    /// <summary>62^5 - every 5-character key lies in [0, KeySpace).</summary>
    private const uint KeySpace = 916_132_832;

    public static string Key(LcNode node)
    {
        return Encode(node.EnsureIdentity());
    }

    public static string Alternative(LcNode version)
    {
        return $"alternative/{Key(version)}";
    }

    public static string Group(LcNode version, LcNode group)
    {
        return $"{Alternative(version)}/group/{Key(group)}";
    }

    public static string Row(LcNode version, LcNode group, LcNode row)
    {
        return $"{Group(version, group)}/row/{Key(row)}";
    }

    public static string Report(LcNode report)
    {
        return $"{Reports}/{Key(report)}";
    }

    public static LcVersion? FindVersion(LcProject? project, string key)
    {
        return Match(project?.Versions?.Children.OfType<LcVersion>(), key);
    }

    public static LcGroup? FindGroup(LcVersion? version, string key)
    {
        return Match(Descendants<LcGroup>(version), key);
    }

    public static LcRow? FindRow(LcNode? group, string key)
    {
        return Match(Descendants<LcRow>(group), key);
    }

    public static LcReport? FindReport(LcProject? project, string key)
    {
        return Match(project?.Reports?.Children.OfType<LcReport>(), key);
    }

    /// <summary>
    /// The help topic for a route path (PRD-15): path keys are overlay data, so the keyed segments are dropped
    /// and <c>alternative/group</c> is recognised as the rows tab. <c>rapporter</c> tops' meaning depends on
    /// the sub-page, so only the indices are stripped - <c>rapporter/&lt;key&gt;</c> maps to rapporter.
    /// </summary>
    public static string HelpTopic(string path)
    {
        var topic = string.Join('/', StripKeySegments(path));
        // Only the bare group path is remapped. Every other stripped path is its own topic.
        return topic == "alternative/group" ? "alternative/group/rows" : topic;
    }

    /// <summary>Drop the 5-char keys following route tags, returning the remaining path segments (used for breadcrumb generation).</summary>
    public static string[] StripKeySegments(string path)
    {
        var raw = path.Trim('/').Split('/');
        // A segment is dropped when the one before it is a route tag. For example,
        // "alternative/Ab3dE/group/x9Y2z" keeps only "alternative" and "group". The first segment
        // is always kept.
        return raw.Where((p, i) => i == 0 || raw[i - 1] is not ("alternative" or "group" or "row" or Reports)).ToArray();
    }

    /// <summary>
    /// The guid's first 4 bytes become an integer reduced into <see cref="KeySpace"/>, then five base-62 digits
    /// are produced by repeated remainder division.
    /// </summary>
    private static string Encode(Guid id)
    {
        Span<byte> b = stackalloc byte[16];
        id.TryWriteBytes(b);
        // The first four guid bytes, reduced modulo 62^5, fix the key. Only those four bytes
        // count, so guids that differ only in later bytes share a key.
        uint n = BitConverter.ToUInt32(b) % KeySpace; // in [0, 62^5)
        Span<char> c = stackalloc char[5];
        // Fills from the right, so the least significant base-62 digit ends up last. For example,
        // n = 0 gives "00000" and n = 63 gives "00011".
        for (int i = 4; i >= 0; i--)
        {
            c[i] = Alphabet[(int)(n % 62)];
            n /= 62;
        }
        return new string(c);
    }

    private static T? Match<T>(IEnumerable<T>? candidates, string key) where T : LcNode
    {
        if (candidates is null || string.IsNullOrEmpty(key))
        {
            return null;
        }
        // A 5-character key can never parse as a GUID, so checking this first cannot hide a real
        // short key.
        if (Guid.TryParse(key, out var id))
        {
            // A parseable GUID is an identity lookup, never a keyspace candidate.
            return id == Guid.Empty ? null : candidates.FirstOrDefault(c => c.UUID == id);
        }
        // Anything that is not exactly five alphabet characters is refused without scanning the
        // candidates.
        if (key.Length != 5 || key.Any(ch => !Alphabet.Contains(ch)))
        {
            return null;
        }
        // Nodes with an empty UUID have no key. When two nodes share a key, the first one in
        // enumeration order wins.
        return candidates.FirstOrDefault(c => c.UUID != Guid.Empty && Encode(c.UUID) == key);
    }

    private static IEnumerable<T> Descendants<T>(LcNode? root) where T : LcNode
    {
        if (root?.Children is null)
        {
            yield break;
        }
        // Depth-first, parent before children. The search also descends into a matching node, so
        // nested matches are found too.
        foreach (var child in root.Children)
        {
            if (child is T match)
            {
                yield return match;
            }
            foreach (var d in Descendants<T>(child))
            {
                yield return d;
            }
        }
    }
}
