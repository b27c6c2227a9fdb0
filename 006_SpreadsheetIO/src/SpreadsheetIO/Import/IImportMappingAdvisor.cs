namespace SpreadsheetIO.Import;

/// <summary>
/// An extra source of column-to-target suggestions for <see cref="ImportAnalyzer"/>
/// (for example a semantic match of the headers). Its scores are weighted by <see cref="Weight"/>
/// and shown with <see cref="ReasonKind.Semantic"/>.
/// </summary>
public interface IImportMappingAdvisor
{
	/// <summary>A short name for logs.</summary>
	string Name { get; }
	/// <summary>The factor the advisor's scores are multiplied by (0-1).</summary>
	double Weight { get; }
	/// <summary>Whether the advisor can answer now; an unavailable advisor is skipped.</summary>
	bool IsAvailable { get; }
	/// <summary>Scores the requested targets for the requested columns.</summary>
	Task<IReadOnlyList<ColumnSuggestion>> SuggestAsync(ImportAdviceRequest request, CancellationToken ct);
}

/// <summary>
/// What an advisor is asked about: the profiled columns (index, header, samples) and the targets to score.
/// </summary>
/// <param name="Columns">The columns to score.</param>
/// <param name="Targets">The targets that may be suggested.</param>
public sealed record ImportAdviceRequest(
	IReadOnlyList<ColumnProfile> Columns,
	IReadOnlyList<ImportTarget> Targets);
