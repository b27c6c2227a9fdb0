namespace SpreadsheetIO.Import;

/// <summary>
/// One piece of evidence behind a guess, served as structured data so the
/// caller can render it in its own language.
/// </summary>
/// <param name="Kind">Which piece of evidence this is.</param>
/// <param name="Arg">The evidence's text payload where it has one, null otherwise.</param>
/// <param name="Percent">A share as a whole percentage where the evidence has one, null otherwise.</param>
/// <param name="Column">A zero-based column the evidence refers to, null otherwise.</param>
public sealed record MappingReason(
	ReasonKind Kind,
	string? Arg = null,
	int? Percent = null,
	int? Column = null);
