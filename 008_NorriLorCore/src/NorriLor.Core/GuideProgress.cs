/*
 * Converts a user's finished-guide contexts to and from a comma-separated string, and keeps such a
 * set in memory. Both parts trim and lowercase each context, so "Intro " and "intro" count as one
 * guide.
 */
namespace NorriLor.Core;

/// <summary>
/// Pure compute for which guides a user has finished, stored as a comma-separated
/// list of guide contexts.
/// </summary>
public static class GuideProgress
{
    /// <summary>
    /// A null or empty input gives an empty set; for example " A, ,b" becomes {"a","b"}.
    /// </summary>
    public static HashSet<string> Parse(string? csv) =>
        (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => s.ToLowerInvariant())
            .ToHashSet();

    public static string? Serialize(IEnumerable<string> contexts)
    {
        var cleaned = contexts.Select(c => c.Trim().ToLowerInvariant())
            .Where(c => c.Length > 0)
            .Distinct()
            .OrderBy(c => c, StringComparer.Ordinal)
            .ToList();

        // Ordinal sorting makes equal sets serialize identically: {"b","a"} gives "a,b". When
        // nothing remains, this returns null rather than an empty string.
        return cleaned.Count == 0 ? null : string.Join(",", cleaned);
    }
}

/// <summary>
/// In-memory guide progress store.
/// </summary>
public sealed class MemoryGuideProgressStore : IGuideProgressStore
{
    public System.Collections.Generic.IReadOnlySet<string> Completed => _completed;

    public System.Threading.Tasks.Task MarkCompletedAsync(
        string guideContext,
        System.Threading.CancellationToken ct = default)
    {
        // Marking an already completed guide leaves the set unchanged.
        _completed.Add(guideContext.Trim().ToLowerInvariant());

        return System.Threading.Tasks.Task.CompletedTask;
    }

    public System.Threading.Tasks.Task ResetAsync(
        string guideContext,
        System.Threading.CancellationToken ct = default)
    {
        _completed.Remove(guideContext.Trim().ToLowerInvariant());

        return System.Threading.Tasks.Task.CompletedTask;
    }

    private readonly System.Collections.Generic.HashSet<string> _completed = new();
}
