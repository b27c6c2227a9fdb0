namespace LcViews;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

public static class ViewModes {
	/// <summary>A chart is only offered up to this many rows.</summary>
	public const int MaxChartRows = 500;

	/// <summary>Why <paramref name="view"/> cannot be shown as <paramref name="mode"/> by this result — or null if it can.</summary>
	public static string? Rejection(ViewDefinition view, ViewMode mode, ViewResult result) =>
		Rejection(view, mode, mode == ViewMode.Chart ? LargestPanel(result) : result.RowCount);

	/// <summary>A split table shows its biggest panel — an empty first slice is no reason to reject a view with rows in it.</summary>
	private static int LargestPanel(ViewResult result) =>
		result.Panels.Count == 0 ? 0 : result.Panels.Max(p => p.Table.Rows.Count);

	/// <summary>
	/// Table mode needs AllowTable and at least one row. Chart mode needs a chart option and 1 to
	/// MaxChartRows rows, so 500 rows pass and 501 are rejected.
	/// </summary>
	public static string? Rejection(ViewDefinition view, ViewMode mode, int rowCount) {
		if (mode == ViewMode.Table) {
			if (!view.AllowTable) {
				return "Denne visning kan kun vises som graf.";
			}
			return rowCount == 0 ? "Forespørgslen gav ingen rækker." : null;
		}
		if (!view.HasChart) {
			return "Denne visning har ingen graf-opsætning.";
		}
		if (rowCount == 0) {
			return "Forespørgslen gav ingen rækker at tegne.";
		}
		return rowCount > MaxChartRows
			? $"For mange rækker til en graf ({rowCount:N0}). Grænsen er {MaxChartRows:N0} — brug tabellen, eller sæt en limit på forespørgslen."
			: null;
	}

	/// <summary>The mode to open in, falling back to the other one when the default cannot be shown.</summary>
	public static ViewMode Opening(ViewDefinition view, ViewResult result) =>
		Rejection(view, view.Default, result) is null ? view.Default : Other(view.Default);

	/// <summary>Opening without a fetched result, judged by a row count alone.</summary>
	public static ViewMode Opening(ViewDefinition view, int rowCount) =>
		Rejection(view, view.Default, rowCount) is null ? view.Default : Other(view.Default);

	/// <summary>
	/// Anything that is not a chart maps to a chart, so this assumes there are only two modes.
	/// </summary>
	static ViewMode Other(ViewMode mode) => mode == ViewMode.Chart ? ViewMode.Table : ViewMode.Chart;
}
public static class ViewSpecValidator {
	/// <summary>
	/// What is wrong with this view — or null when it is one the engine can build. Written for the person who
	/// would fix it: it names the bad dimension, measure and its alternatives.
	/// </summary>
	public static string? Rejection(ViewSpec spec) {
		if (spec is null) {
			return "Forespørgslen mangler.";
		}
		SourceDef? source = Catalog.Source(spec.Source);
		if (source is null) {
			return $"Kilden '{spec.Source}' findes ikke. Vælg en af: {string.Join(", ", Catalog.Sources.Select(s => s.Name))}.";
		}
		if (spec.Measures.Count == 0) {
			return "Forespørgslen skal have mindst ét measure.";
		}
		foreach (string name in spec.Measures) {
			if (source.Measure(name) is null) {
				return $"Measuren '{name}' findes ikke i kilden '{source.Name}'. Mulige: {string.Join(", ", source.Measures.Select(m => m.Name))}.";
			}
		}
		// This runs after the existence check, and "Revenue" and "revenue" count as the same
		// measure.
		if (spec.Measures.Distinct(StringComparer.OrdinalIgnoreCase).Count() != spec.Measures.Count) {
			return "Den samme measure er angivet flere gange.";
		}
		foreach (string name in spec.GroupBy) {
			if (source.Dimension(name) is null) {
				return $"Dimensionen '{name}' findes ikke i kilden '{source.Name}'. Mulige: {string.Join(", ", source.Dimensions.Select(d => d.Name))}.";
			}
		}
		if (spec.GroupBy.Distinct(StringComparer.OrdinalIgnoreCase).Count() != spec.GroupBy.Count) {
			return "Den samme dimension er angivet flere gange i groupBy.";
		}
		string? pivot = spec.Pivot;
		if (pivot is not null) {
			if (source.Dimension(pivot) is null) {
				return $"Pivot-dimensionen '{pivot}' findes ikke i kilden '{source.Name}'.";
			}
			// GroupBy is compared case-insensitively, so "Region" here clashes with "region"
			// there.
			if (spec.GroupBy.Contains(pivot, StringComparer.OrdinalIgnoreCase)) {
				return "'" + pivot + "' kan ikke både være pivot og stå i groupBy — vælg det ene.";
			}
		}
		string? facet = spec.Facet;
		if (facet is not null) {
			if (source.Dimension(facet) is null) {
				return $"Facet-dimensionen '{facet}' findes ikke i kilden '{source.Name}'.";
			}
			if (spec.GroupBy.Contains(facet, StringComparer.OrdinalIgnoreCase)) {
				return "'" + facet + "' kan ikke både være facet og stå i groupBy — vælg det ene.";
			}
			// With no pivot, string.Equals against null is false, so a facet alone passes.
			if (string.Equals(facet, spec.Pivot, StringComparison.OrdinalIgnoreCase)) {
				return "'" + facet + "' kan ikke både være facet og pivot — vælg det ene.";
			}
		}
		// A missing filter list counts as no filters, but a filter that is present must name at
		// least one value.
		foreach (Filter filter in spec.Filters ?? []) {
			if (source.Dimension(filter.Dimension) is null) {
				return $"Filteret peger på dimensionen '{filter.Dimension}', som ikke findes i kilden '{source.Name}'.";
			}
			if (filter.Values.Count == 0) {
				return "Filteret på '" + filter.Dimension + "' har ingen værdier.";
			}
		}
		// Sort is also allowed to be null, and then there is nothing to check.
		foreach (SortKey sort in spec.Sort ?? []) {
			if (!IsSortable(spec, source, sort.By)) {
				return "Der kan ikke sorteres efter '" + sort.By + "' — sortering skal pege på en dimension i groupBy eller en measure i forespørgslen.";
			}
		}
		// The pattern only matches a limit that is present, so a null limit passes and 0 or a
		// negative value is rejected.
		if (spec.Limit is <= 0) {
			return "Limit skal være større end nul.";
		}
		// An unknown unit is reported only when every other check has passed.
		return Units.IsKnown(spec.Unit) ? null : $"Enheden '{spec.Unit}' kendes ikke. Mulige: {string.Join(", ", Units.All)}.";
	}

	/// <summary>
	/// With a pivot, a column such as "north__revenue" is sortable when "revenue" is a known
	/// measure. Only the first "__" splits, so "a__b__c" looks up "b__c".
	/// </summary>
	static bool IsSortable(ViewSpec spec, SourceDef source, string by) =>
		spec.GroupBy.Contains(by, StringComparer.OrdinalIgnoreCase) ||
		spec.Measures.Contains(by, StringComparer.OrdinalIgnoreCase) ||
		// With a pivot, a column name carries a known measure after its first "__".
		(spec.Pivot is not null && by.Contains("__", StringComparison.Ordinal) && source.Measure(by[(by.IndexOf("__", StringComparison.Ordinal) + 2)..]) is not null);
}
public sealed record ResultColumn(string Name, string Label, ColumnKind Kind, string? Unit = null, MeasureFamily? Family = null) {
	/// <summary>The label, followed by the unit in parentheses when there is one.</summary>
	public string Header => string.IsNullOrEmpty(Unit) ? Label : $"{Label} ({Unit})";

	public static ResultColumn Text(string name, string? label = null) => new(name, label ?? name, ColumnKind.Text);
	public static ResultColumn Number(string name, string? label = null, string? unit = null, MeasureFamily? family = null) => new(name, label ?? name, ColumnKind.Number, unit, family);
	public static ResultColumn Year(string name, string? label = null) => new(name, label ?? name, ColumnKind.Year);
}

public sealed record TableResult(IReadOnlyList<ResultColumn> Columns, IReadOnlyList<object?[]> Rows) {
	public int RowCount => Rows.Count;

	/// <summary>
	/// This returns the first column whose name matches case-insensitively, or -1 when none does.
	/// </summary>
	public int IndexOf(string columnName) {
		for (int i = 0; i < Columns.Count; i++) {
			if (string.Equals(Columns[i].Name, columnName, StringComparison.OrdinalIgnoreCase)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// This is one shared instance with no columns and no rows.
	/// </summary>
	public static readonly TableResult Empty = new([], []);
}
public sealed record ViewDefinition {
	public required string Id { get; init; }
	public required string Name { get; init; }

	/// <summary>
	/// True when <see cref="Name"/> is a concept id ("ViewNames.leaseDays") rather than text for the person.
	/// See <see cref="DisplayName"/>.
	/// </summary>
	public bool NameIsKey { get; init; } = false;

	/// <summary>
	/// The name as the person sees it. Concept ids localize through the supplied lookup; without one, or when
	/// the name is not a key, the name is shown as it stands.
	/// </summary>
	public string DisplayName(Func<string, string>? localize = null) =>
		NameIsKey && localize is not null ? localize(Name) : Name;
	public string? Description { get; init; }
	public required ViewSpec Spec { get; init; }
	public string? Option { get; init; }
	/// <summary>
	/// Without a stored value, a view opens as a table and may be shown as one.
	/// </summary>
	public ViewMode Default { get; init; } = ViewMode.Table;
	public bool AllowTable { get; init; } = true;
	public string? Parameter { get; init; }
	public string[]? Tags { get; init; }
	public bool Editable { get; init; } = false;

	/// <summary>
	/// This is derived from Option, so it is left out of the saved JSON.
	/// </summary>
	[JsonIgnore]
	public bool HasChart => !string.IsNullOrWhiteSpace(Option);

	public static readonly JsonSerializerOptions Json = new() {
		PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
		WriteIndented = true,
		Converters = { new JsonStringEnumConverter() },
		// Keeps <, > and & readable in the saved file instead of escaping them as "\u003e" and the like.
		Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
	};
}
public sealed record Filter(string Dimension, IReadOnlyList<string> Values);
