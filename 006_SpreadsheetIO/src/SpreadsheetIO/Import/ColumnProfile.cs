namespace SpreadsheetIO.Import;

/// <summary>
/// Per-column statistics the target guess is made from.
/// </summary>
/// <param name="Index">The zero-based column index.</param>
/// <param name="Header">The header as it appears in the file, maybe empty.</param>
/// <param name="Samples">Example values from the column.</param>
/// <param name="NumericShare">The share of non-empty cells that parse as numbers.</param>
/// <param name="IntegerShare">The share of non-empty cells that parse as whole numbers.</param>
/// <param name="SmallIntShare">The share that parse as small whole numbers.</param>
/// <param name="TypicalLifetimeShare">The share that parse as whole numbers in a typical lifetime range.</param>
/// <param name="UnitVocabShare">The share spelling a known unit word.</param>
/// <param name="SfBPatternShare">The share matching the SfB pattern.</param>
/// <param name="TextShare">The share that are plain text.</param>
/// <param name="DistinctRatio">Distinct values over non-empty cells.</param>
/// <param name="AvgLength">The mean character length of the non-empty cells.</param>
/// <param name="NonEmptyCount">How many cells had content.</param>
public sealed record ColumnProfile(
	int Index,
	string Header,
	IReadOnlyList<string> Samples,
	double NumericShare,
	double IntegerShare,
	double SmallIntShare,
	double TypicalLifetimeShare,
	double UnitVocabShare,
	double SfBPatternShare,
	double TextShare,
	double DistinctRatio,
	double AvgLength,
	int NonEmptyCount);
