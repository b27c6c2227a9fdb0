using System;
using System.Collections.Generic;
using System.Linq;

namespace LcViews;

/// <summary>One slice of a view's output: a caption, and the table under it.</summary>
public sealed record ViewPanel(string? Title, TableResult Table);

/// <summary>
/// A view's output. A flat one is a single panel with no title; a faceted one
/// is a panel per column value, each with its own table.
/// </summary>
public sealed record ViewResult(IReadOnlyList<ViewPanel> Panels, string? Rejection) {
    public bool Ok => Rejection == null;
    /// <summary>
    /// This is only the first panel's table, so the other panels of a faceted result are ignored
    /// here. A rejected result has no panels and yields TableResult.Empty.
    /// </summary>
    public TableResult Table => Panels.Count > 0 ? Panels[0].Table : TableResult.Empty;
    public int RowCount => Panels.Sum(p => p.Table.Rows.Count);

    /// <summary>True when the output falls into captioned panels.</summary>
    public bool IsFaceted => Panels.Count > 1 || Panels.Any(p => p.Title != null);

    public static ViewResult Rejected(string reason) => new(Array.Empty<ViewPanel>(), reason);

    /// <summary>
    /// One untitled panel, so IsFaceted stays false.
    /// </summary>
    public static ViewResult Single(TableResult table) => new([new ViewPanel(null, table)], null);
}
