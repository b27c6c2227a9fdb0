using NorriLor.Core;
using AlvaNor.Services;

namespace SolvaVel.Services;

/// <summary>
/// Guide progress backed by the app's UI prefs, like the hints toggle
/// - one source so the xLCC and SolvaVel hosts share the ledger.
/// </summary>
public sealed class UiPrefsGuideProgressStore : IGuideProgressStore
{
    private const string Key = "lccbygguidesdone";
    private IUiPrefsStore prefs;
    private HashSet<string>? _completed;

    public UiPrefsGuideProgressStore(IUiPrefsStore prefs)
    {
        this.prefs = prefs;
    }

    /// <summary>
    /// Read from prefs once, on first access. After that the in-memory set is authoritative.
    /// </summary>
    public IReadOnlySet<string> Completed => _completed ??= GuideProgress.Parse(prefs.Get(Key));

    public async Task MarkCompletedAsync(string guideContext,
        CancellationToken ct = default)
    {
        // This cast holds because Completed always returns the HashSet field.
        var set = (HashSet<string>)Completed;
        // Normalised by trimming and lower-casing, so " Intro " and "intro" are one entry. Adding
        // an existing entry writes nothing.
        if (!set.Add(guideContext.Trim().ToLowerInvariant()))
        {
            return;
        }
        await prefs.SetAsync(Key, GuideProgress.Serialize(set));
    }

    public async Task ResetAsync(string guideContext,
        CancellationToken ct = default)
    {
        var set = (HashSet<string>)Completed;
        // Removing an absent entry also skips the prefs write.
        if (!set.Remove(guideContext.Trim().ToLowerInvariant()))
        {
            return;
        }
        await prefs.SetAsync(Key, GuideProgress.Serialize(set));
    }
}
