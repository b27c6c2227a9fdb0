/*
 * Exposes a pool of library rows as a searchable collection. GetItems snapshots the pool and
 * yields one item per row, whose id is its index in that snapshot. ActivateAsync and NodeFor map
 * such an id back to a row, re-reading the pool when the index lies past the snapshot's end.
 * Fingerprint hashes the rows' texts with a 64-bit FNV-1a variant and caches the result until
 * Invalidate clears it together with the snapshot. Static helpers build row pools for master and
 * criteria libraries and derive a shared id for user libraries.
 */
using NorriLor.Core;
using LcModel;

namespace SolvaVel.Services;

/// <summary>
///     En søgbar side af materialekataloget: frit navn, materiale, arbejde, kode, beskrivelse
///     og kontoplan.
/// </summary>
public sealed class LibrarySearchCollection : ISearchCollection
{
    public const string MasterCollectionId = "library-master";
    public const string CriteriaCollectionId = "library-criteria";

    /// <summary>
    /// The standard 64-bit FNV offset basis and prime; Fnv mixes in whole UTF-16 chars rather than
    /// bytes.
    /// </summary>
    private const ulong FnvOrigin = 14695981039346656037UL;
    private const ulong FnvPrime = 1099511628211UL;

    private readonly Func<IEnumerable<LcNode>> _pool;
    private readonly Func<LcNode, Task> _activate;
    /// <summary>
    /// A null value means the next read of Fingerprint recomputes it.
    /// </summary>
    private string? _fingerprint;
    /// <summary>
    /// Item ids are indexes into this list, so replacing it can change which row an older id points
    /// to.
    /// </summary>
    private List<LcNode> _snapshot = new();

    public LibrarySearchCollection(string sourceId, Func<IEnumerable<LcNode>> rows, Func<LcNode, Task> openRow)
    {
        Id = sourceId;
        _pool = rows;
        _activate = openRow;
        // Relative field weights, from 1.0 for the name down to 0.3 for the account plan; the keys
        // match those in the field dictionaries built by GetItems.
        Fields = new[]
        {
            new SearchFieldSpec("navn", 1.0),
            new SearchFieldSpec("materiale", 0.9),
            new SearchFieldSpec("arbejde", 0.8),
            new SearchFieldSpec("kode", 0.5),
            new SearchFieldSpec("beskrivelse", 0.5),
            new SearchFieldSpec("kontoplan", 0.3),
        };
    }

    /// <summary>Den samlende katalog — alle forkalkulationernes rækker.</summary>
    public static IEnumerable<LcNode> MasterLibraryRows(LcProject master) =>
        master.CostDataBreakdowns.Children.SelectMany(n => n.FlatRows);

    /// <summary>
    ///     Brugerbibliotekernes fælles kollektions-id — afledt af bibliotekernes UUID'er
    ///     (eller navne). Tom pulje giver null.
    /// </summary>
    public static string? UserCollectionId(IEnumerable<LcNode> userLibraries)
    {
        var any = false;
        var h = FnvOrigin;

        // Sorting by UUID (or name) makes the id independent of enumeration order: libraries B, A
        // hash the same as A, B.
        foreach (var l in userLibraries.OrderBy(l => l.UUIDAsText ?? l.Name, StringComparer.Ordinal))
        {
            any = true;
            h = Fnv(h, l.UUIDAsText ?? l.Name ?? "");
        }

        // An empty pool gives null instead of the hash of nothing; x16 pads the hash to 16 hex
        // digits.
        return any ? $"library-user-{h:x16}" : null;
    }

    public void Invalidate()
    {
        // After this the next Fingerprint read rehashes the pool, and the next NodeFor call
        // re-reads it because every index is past the empty snapshot.
        _fingerprint = null;
        _snapshot = new();
    }

    /// <summary>Alle kriterier i et bibliotek, fundet rekursivt gennem dets grupper.</summary>
    public static IEnumerable<LcNode> CriteriaLibraryRows(LcNode library)
    {
        foreach (var child in library.Children)
        {
            // The recursion descends only into non-criterion children, so children of a criterion
            // are never visited.
            if (child is LcCriterion)
            {
                yield return child;
            }
            else
            {
                foreach (var row in CriteriaLibraryRows(child))
                {
                    yield return row;
                }
            }
        }
    }

    public string Id { get; }
    public IReadOnlyList<SearchFieldSpec> Fields { get; }

    /// <summary>
    ///     Indholdets fingeraftryk (navne, materialer, arbejder, koder, beskrivelser og kontoplan).
    ///     Udregnes først når det efterspørges.
    /// </summary>
    public string Fingerprint => _fingerprint ??= ComputeFingerprint();

    private string ComputeFingerprint()
    {
        var h = FnvOrigin;

        // The pool is enumerated anew on each computation; if rows change without Invalidate, the
        // cached value no longer matches them.
        foreach (var row in _pool())
        {
            foreach (var text in new[] { row.Label, row.Material, row.Task, row.Code, row.AttributeCodes,
                Description(row), row.GetSourceNode()?.Label })
            {
                // A null text hashes as "|" so it differs from an empty one, and Fnv's trailing
                // newline keeps "ab","c" apart from "a","bc".
                h = Fnv(h, text ?? "|");
            }
        }

        return h.ToString("x16");
    }

    private static ulong Fnv(ulong hash, string text)
    {
        foreach (var c in text)
        {
            hash ^= c;
            hash *= FnvPrime;
        }

        hash ^= '\n';
        hash *= FnvPrime;
        return hash;
    }

    /// <summary>
    ///     Én søgeprofil pr. række i puljen; rækkens indeks i øjebliksbilledet er dens id.
    /// </summary>
    public IEnumerable<SearchableItem> GetItems()
    {
        // Because this is an iterator, the snapshot is taken only when enumeration starts, and it
        // binds the ids yielded below.
        _snapshot = _pool().ToList();

        for (var i = 0; i < _snapshot.Count; i++)
        {
            var r = _snapshot[i];
            var label = r.Label ?? "";
            var material = r.Material ?? "";
            var task = r.Task ?? "";
            var desc = Description(r);
            var source = r.GetSourceNode()?.Label ?? "";

            // The second dictionary holds context-enriched texts and has no "kode" entry.
            yield return new SearchableItem(
                i.ToString(),
                label, // Søgningens titel.
                new Dictionary<string, string>
                {
                    ["navn"] = label,
                    ["materiale"] = material,
                    ["arbejde"] = task,
                    ["kode"] = string.Join(" ", new[] { r.Code, r.AttributeCodes }.Where(c => !string.IsNullOrWhiteSpace(c))),
                    ["beskrivelse"] = desc,
                    ["kontoplan"] = source,
                },
                new Dictionary<string, string>
                {
                    ["navn"] = WithContext(label, material, task, source),
                    ["materiale"] = WithContext(material, label, "", source),
                    ["arbejde"] = WithContext(task, label, "", source),
                    ["beskrivelse"] = WithContext(desc, label, "", source),
                });
        }
    }

    private static string Description(LcNode node) => node.Information?.InnerTextsFiltered?.Trim() ?? "";

    // Hovedteksten efterfulgt af de øvrige, afvigende tekster og gruppen i parentes.
    private static string WithContext(string main, string second, string third, string group)
    {
        // An empty main text gives an empty result even when context exists.
        if (string.IsNullOrWhiteSpace(main))
        {
            return "";
        }

        // Context equal to the main text is dropped: main "Beton", second "beton", third "Støb",
        // group "Fundament" gives "Beton — Støb (Fundament)".
        var rest = new[] { second, third }.Where(s => !string.IsNullOrWhiteSpace(s) && !string.Equals(s, main, StringComparison.OrdinalIgnoreCase)).ToList();
        var text = rest.Count > 0 ? $"{main} — {string.Join(" ", rest)}" : main;

        return string.IsNullOrWhiteSpace(group) ? text : $"{text} ({group})";
    }

    public Task ActivateAsync(string itemId)
    {
        var node = NodeFor(itemId);

        // An unknown id completes without calling the open callback.
        return node == null ? Task.CompletedTask : _activate(node);
    }

    public LcNode? NodeFor(string itemId)
    {
        // Non-numeric or negative ids give null.
        if (!int.TryParse(itemId, out var index) || index < 0)
        {
            return null;
        }

        // An index past the snapshot gets one re-read of the pool: after Invalidate, id "3"
        // returns row 3 if the pool now has at least four rows.
        if (index >= _snapshot.Count)
        {
            _snapshot = _pool().ToList();
        }

        return index >= _snapshot.Count ? null : _snapshot[index];
    }
}
