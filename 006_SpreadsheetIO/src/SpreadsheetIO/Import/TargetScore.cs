namespace SpreadsheetIO.Import;

/// <summary>
/// One target's score for a column and the evidence behind it.
/// </summary>
/// <param name="Target">The scored target.</param>
/// <param name="Score">The score; higher is better.</param>
/// <param name="Reason">The evidence behind this score.</param>
public sealed record TargetScore(
	ImportTarget Target,
	double Score,
	MappingReason Reason);
