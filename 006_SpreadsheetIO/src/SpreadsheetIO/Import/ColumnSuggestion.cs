namespace SpreadsheetIO.Import;

/// <summary>
/// One source column's scored targets.
/// </summary>
/// <param name="ColumnIndex">The zero-based column this describes.</param>
/// <param name="Scores">The scored targets for this column.</param>
public sealed record ColumnSuggestion(
	int ColumnIndex,
	IReadOnlyList<TargetScore> Scores);
