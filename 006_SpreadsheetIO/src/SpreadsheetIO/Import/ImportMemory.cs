using System;
using System.Collections.Generic;
using System.Linq;

namespace SpreadsheetIO.Import
{
    /* ImportMemory.cs
     *
     * Remembers the confirmed column mapping and parse settings of an import, keyed by the
     * signature of the pasted layout (ImportAnalysis.Signature), so pasting the same layout
     * again restores them. The store is serialized (System.Text.Json) by the caller.
     */
    public static class ImportMemory
    {
        // The most entries kept; the oldest are dropped first
        public const int MaxEntries = 50;

        public static ImportMemoryEntry? Find(ImportMemoryStore store, string signature) =>
            string.IsNullOrEmpty(signature) ? null : store.Entries.FirstOrDefault(e => e.Signature == signature);

        public static void Remember(ImportMemoryStore store, ImportMemoryEntry entry)
        {
            store.Entries.RemoveAll(e => e.Signature == entry.Signature);
            store.Entries.Insert(0, entry);
            if (store.Entries.Count > MaxEntries)
            {
                store.Entries.RemoveRange(MaxEntries, store.Entries.Count - MaxEntries);
            }
        }

        public static void Forget(ImportMemoryStore store, string signature) =>
            store.Entries.RemoveAll(e => e.Signature == signature);

        // Puts the remembered targets on the analysis' columns. Columns the entry did not map are
        // set to Ignored (they were ignored when the mapping was confirmed).
        public static void Apply(ImportAnalysis analysis, ImportMemoryEntry entry)
        {
            var remembered = entry.Columns.ToDictionary(c => c.Index);
            foreach (var column in analysis.Columns)
            {
                if (remembered.TryGetValue(column.Index, out var saved))
                {
                    column.Target = saved.Target;
                    column.Confidence = 1;
                    column.Reasons = new[] { new MappingReason(ReasonKind.Remembered, saved.Header) };
                }
                else
                {
                    column.Target = ImportTarget.Ignored;
                    column.Confidence = 1;
                    column.Reasons = new[] { new MappingReason(ReasonKind.Remembered) };
                }
            }
            analysis.RememberedMappingApplied = true;
        }
    }

    // One remembered import
    public sealed class ImportMemoryEntry
    {
        public string Signature { get; set; } = "";
        public DelimiterKind DelimiterKind { get; set; }
        public DecimalStyle DecimalStyle { get; set; }
        public bool HasHeader { get; set; }
        public int GwpHorizonYears { get; set; } = 1;
        public List<ImportMemoryColumn> Columns { get; set; } = new();
        public DateTime SavedUtc { get; set; }

        public static ImportMemoryEntry From(ImportAnalysis analysis, IReadOnlyDictionary<int, ImportTarget> mapping, ImportOptions options)
        {
            return new ImportMemoryEntry
            {
                Signature = analysis.Signature,
                DelimiterKind = analysis.Delimiter,
                DecimalStyle = analysis.Decimal,
                HasHeader = analysis.HasHeader,
                GwpHorizonYears = options.GwpHorizonYears,
                Columns = mapping
                    .Where(kv => kv.Value != ImportTarget.Ignored)
                    .OrderBy(kv => kv.Key)
                    .Select(kv => new ImportMemoryColumn
                    {
                        Index = kv.Key,
                        Header = analysis.Columns.FirstOrDefault(c => c.Index == kv.Key)?.Header ?? "",
                        Target = kv.Value,
                    })
                    .ToList(),
                SavedUtc = DateTime.UtcNow,
            };
        }
    }

    // One remembered column
    public sealed class ImportMemoryColumn
    {
        public int Index { get; set; }
        public string Header { get; set; } = "";
        public ImportTarget Target { get; set; }
    }

    // The remembered imports (persisted by the caller)
    public sealed class ImportMemoryStore
    {
        public List<ImportMemoryEntry> Entries { get; set; } = new();
    }
}
