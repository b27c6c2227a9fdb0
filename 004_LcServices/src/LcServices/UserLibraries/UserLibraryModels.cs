using LcModel;

namespace LcServices.UserLibraries;

/// <summary>Identity plus the labels a user needs to recognise a row.</summary>
public sealed record LibraryRowRef(Guid Uuid, string Code, string Label, string Variant)
{
    /// <summary>
    /// Null code and variant become empty strings, and a missing Label falls back to Name, so Text
    /// never has to handle null.
    /// </summary>
    public static LibraryRowRef Of(LcNode row) => new(
        row.UUID,
        row.FirstCode ?? string.Empty,
        row.Label ?? row.Name ?? string.Empty,
        row.Variant ?? string.Empty);

    /// <summary>The string shown in the interactive list.</summary>
    public string Text
    {
        get
        {
            var text = string.IsNullOrWhiteSpace(Code) ? Label : $"{Code} {Label}";
            // A variant equal to the label, ignoring case, is dropped. Code "A1", Label "Wall",
            // Variant "Brick" gives "A1 Wall · Brick"; Variant "wall" gives "A1 Wall".
            if (!string.IsNullOrWhiteSpace(Variant)
                && !string.Equals(Variant, Label, StringComparison.CurrentCultureIgnoreCase))
                text += $" · {Variant}";
            return text;
        }
    }
}

/// <summary>A row present in both the base and merged library whose content differs.</summary>
public sealed record LibraryRowChange(LibraryRowRef Row, IReadOnlyList<string> ChangedFields);

/// <summary>
/// The changes an import produced: the three question groups of the interactive list
/// plus the unchanged remainder. Empty groups are hidden, not refused.
/// </summary>
public sealed class LibraryImportSummary
{
    public required LibraryImportOutcome Outcome { get; init; }
    public required LcNode Library { get; init; }
    public string LibraryName => Library.Name ?? string.Empty;
    public List<LibraryRowRef> AddedRows { get; init; } = [];
    public List<LibraryRowChange> UpdatedRows { get; init; } = [];
    public List<LibraryRowRef> RemovedRows { get; init; } = [];
    public int UnchangedRows { get; init; }

    public bool HasChanges => AddedRows.Count > 0 || UpdatedRows.Count > 0 || RemovedRows.Count > 0;
}
