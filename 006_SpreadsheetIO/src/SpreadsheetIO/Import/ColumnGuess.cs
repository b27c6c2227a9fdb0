namespace SpreadsheetIO.Import;

/// <summary>
/// One column's entry in the analysis: the settable target, the confidence
/// behind the guess, the column's header and samples for display, and the
/// evidence behind the guess.
/// </summary>
public sealed class ColumnGuess
{
	/// <summary>The zero-based column.</summary>
	public int Index { get; init; }
	/// <summary>The header as it appears in the file - may be empty.</summary>
	public string Header { get; init; }

	/// <summary>
	/// What this column imports into.
	/// </summary>
	public ImportTarget Target { get; set; }

	/// <summary>
	/// The confidence behind the guess.
	/// </summary>
	public double Confidence { get; set; }
	/// <summary>The column's sample values.</summary>
	public IReadOnlyList<string> Samples { get; init; } = Array.Empty<string>();
	/// <summary>
	/// The evidence behind this guess.
	/// </summary>
	public IReadOnlyList<MappingReason> Reasons { get; set; } = Array.Empty<MappingReason>();
	/// <summary>
	/// The scored targets for this column.
	/// </summary>
	public IReadOnlyList<TargetScore> Alternatives { get; set; } = Array.Empty<TargetScore>();
}
