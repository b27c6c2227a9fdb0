using LcModel;

namespace LcViews;

/// <summary>
/// Runs a <see cref="ViewSpec"/> against a project.
///
/// The engine knows nothing about any particular report: it looks the source up in a
/// registry, reads its facts, filters, groups, dresses the result, and sorts it. What you
/// get back differs only in which source and which dimensions you named.
/// </summary>
public sealed class ViewEngine
{
    private readonly Dictionary<string, IViewSource> _sources;

    /// <param name="sources">The sources this engine can run. Their names are matched without regard to case.</param>
    public ViewEngine(IEnumerable<IViewSource> sources) =>
        _sources = sources.ToDictionary(s => s.Definition.Name, StringComparer.OrdinalIgnoreCase);

    /// <summary>An engine with every built-in source registered.</summary>
    public static ViewEngine Default() => new(new IViewSource[]
    {
        new PostingsSource(),
        new YearlySource(),
        new LcaSource(),
        new AreasSource(),
        new RowsSource(),
        new CriteriaSource(),
        new PrerequisitesSource(),
        new CompareSource(),
        new KeyFiguresSource(),
    });

    /// <summary>
    /// Produces the result a view describes.
    ///
    /// The sequence matters:
    ///   1. the spec is checked,
    ///   2. the source is read once for the whole result — for a faceted result that read
    ///      covers all the facets, not one per facet,
    ///   3. within each facet: filter, then group and aggregate or pivot, then sort.
    ///
    /// <paramref name="localize"/> is how translation keys become shown text; a result
    /// whose spec asks for none of it is left untouched.
    /// </summary>
    /// <param name="project">The project to read.</param>
    /// <param name="spec">The view to run. Validated before anything is read.</param>
    /// <param name="versions">The alternatives to read; defaults to the project's active ones.</param>
    /// <param name="localize">Turns a translation key into shown text. Identity when null.</param>
    /// <returns>The table, or a result that says why none could be produced.</returns>
    public ViewResult Run(LcProject? project, ViewSpec spec,
        IReadOnlyList<LcVersion>? versions = null, Func<string, string>? localize = null)
    {
        localize ??= key => key;

        var rejection = ViewSpecValidator.Rejection(spec);
        if (rejection != null) return ViewResult.Rejected(rejection);
        if (project == null) return ViewResult.Rejected("Der er ikke indlæst et projekt.");

        if (!_sources.TryGetValue(spec.Source, out var source))
            return ViewResult.Rejected($"Kilden '{spec.Source}' er ikke registreret i motoren.");

        versions ??= project.ActiveVersions?.ToList() ?? [];
        if (versions.Count == 0) return ViewResult.Rejected("Der er ikke valgt nogen alternativer.");

        // Read once, then shape as many times as there are facets.
        var data = source.Read(project, versions);
        var facts = Filter(data, spec);
        // One column set for the whole result: a pivot holds the same spine in every chart,
        // and a comparison reads more than one row of it.
        var columnValues = spec.Pivot == null ? null : PivotValues(data, spec, facts);

        if (spec.Facet == null)
            return ViewResult.Single(Shape(data, spec, facts, columnValues, localize));

        var facetIdx = data.DimIndex(spec.Facet);
        var dim = data.Dimensions[facetIdx];
        List<ViewPanel> panels = [];
        foreach (var group in GroupFacts(facts, new[] { facetIdx }))
        {
            var title = group.Key[0] ?? string.Empty;
            if (dim.ValuesAreKeys && title.Length > 0) title = localize(title);
            panels.Add(new ViewPanel(title, Shape(data, spec, group.Facts, columnValues, localize)));
        }
        return new ViewResult(panels, null);
    }

    private static TableResult Shape(SourceData data, ViewSpec spec, List<Fact> facts,
        IReadOnlyList<string>? columnValues, Func<string, string> localize) => spec.Pivot == null
            ? Flat(data, spec, facts, localize)
            : Pivoted(data, spec, facts, columnValues!, localize);

    /// <summary>
    /// The pivot's columns, in the order a chart shows them: the values the view asks for
    /// first — so a comparison's first alternative always stands before its second — with
    /// any value found in the facts appended. The same list serves every facet, so the
    /// charts line up.
    /// </summary>
    private static List<string> PivotValues(SourceData data, ViewSpec spec, List<Fact> facts)
    {
        var pivotIdx = data.DimIndex(spec.Pivot!);
        var found = new HashSet<string>(facts.Select(f => f.Dims[pivotIdx] ?? string.Empty), StringComparer.Ordinal);
        var asked = spec.Filters?.FirstOrDefault(f =>
            string.Equals(f.Dimension, spec.Pivot, StringComparison.OrdinalIgnoreCase))?.Values;
        List<string> columns = [];
        if (asked != null)
            foreach (var value in asked) if (found.Contains(value)) columns.Add(value);
        var seen = new HashSet<string>(columns, StringComparer.Ordinal);
        foreach (var fact in facts)
        {
            var value = fact.Dims[pivotIdx] ?? string.Empty;
            if (seen.Add(value)) columns.Add(value);
        }
        return columns;
    }

    // The source engine — queries over the project's fact model

    /// <summary>
    /// The values a dimension actually takes among the view's filtered facts, in the order
    /// they are found — so a caller listing these gets the combinations that exist rather
    /// than the ones a project could have. Empty where nothing can be read.
    /// </summary>
    public IReadOnlyList<string> DimensionValues(LcModel.LcProject project, ViewSpec spec, string dimension,
        IReadOnlyList<LcModel.LcVersion>? versions = null)
    {
        if (project == null) return Array.Empty<string>();
        if (!_sources.TryGetValue(spec.Source, out var source)) return Array.Empty<string>();
        versions ??= project.ActiveVersions?.ToList() ?? [];
        if (versions.Count == 0) return Array.Empty<string>();
        var data = source.Read(project, versions);
        var idx = data.DimIndex(dimension);
        if (idx < 0) return Array.Empty<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        List<string> ordered = [];
        foreach (var fact in Filter(data, spec))
        {
            var v = fact.Dims[idx];
            if (v != null && seen.Add(v)) ordered.Add(v);
        }
        return ordered;
    }

    /// <summary>An activity's read of a view: answered once, then looked up as often as a caller asks.</summary>
    public ViewProbe Probe(LcModel.LcProject? project,
        IReadOnlyList<LcModel.LcVersion>? versions = null)
        => new(_sources, project, versions ?? project?.ActiveVersions?.ToList() ?? []);

    /// <summary>The facts every filter admits; a filter on a dimension the source lacks is ignored, and values match without regard to case.</summary>
    private static List<Fact> Filter(SourceData data, ViewSpec spec)
    {
        if (spec.Filters is not { Count: > 0 }) return data.Facts.ToList();
        var predicates = spec.Filters
            .Select(f => (Index: data.DimIndex(f.Dimension), Values: new HashSet<string>(f.Values, StringComparer.OrdinalIgnoreCase)))
            .Where(p => p.Index >= 0)
            .ToList();
        return data.Facts
            .Where(fact => predicates.All(p => p.Values.Contains(fact.Dims[p.Index] ?? string.Empty)))
            .ToList();
    }

    /// <summary>Reads each data source once per probe, then answers questions about whether it has rows.</summary>
    public sealed class ViewProbe
    {
        private Dictionary<string, IViewSource> _sources;
        private LcModel.LcProject? _project;
        private IReadOnlyList<LcModel.LcVersion> _versions;
        private readonly Dictionary<string, SourceData> _read = new(StringComparer.OrdinalIgnoreCase);
        public ViewProbe(Dictionary<string, IViewSource> sources, LcModel.LcProject? project, IReadOnlyList<LcModel.LcVersion> versions) { _sources = sources; _project = project; _versions = versions; }
        public bool HasData(ViewSpec spec)
        {
            if (_project == null || _versions.Count == 0) return false;
            if (ViewSpecValidator.Rejection(spec) != null) return false;
            if (!_sources.TryGetValue(spec.Source, out var source)) return false;
            if (!_read.TryGetValue(spec.Source, out var data)) _read[spec.Source] = data = source.Read(_project, _versions);
            return Filter(data, spec).Count > 0;
        }
    }

    // Shaping — turning selected facts into groups and sums

    private sealed record FactGroup(string[] Key, List<Fact> Facts);

    private static List<FactGroup> GroupFacts(List<Fact> facts, int[] groupIdx)
    {
        if (groupIdx.Length == 0)
            return facts.Count == 0 ? new List<FactGroup>() : new List<FactGroup> { new(Array.Empty<string>(), facts) };
        var order = new List<FactGroup>();
        var byKey = new Dictionary<string[], FactGroup>(KeyComparer.Instance);
        foreach (var fact in facts)
        {
            var key = new string[groupIdx.Length];
            for (int i = 0; i < groupIdx.Length; i++) key[i] = fact.Dims[groupIdx[i]]!;
            if (!byKey.TryGetValue(key, out var group)) { group = new FactGroup(key, new List<Fact>()); byKey[key] = group; order.Add(group); }
            group.Facts.Add(fact);
        }
        return order;
    }

    private static List<FactGroup> SumsLast(List<FactGroup> groups, SourceData data)
    {
        var rowKind = data.DimIndex(Catalog.RowKind.Name);
        if (rowKind < 0 || groups.Count < 2) return groups;
        bool Aggregated(FactGroup g) => g.Facts.All(f => f.Dims[rowKind] == "sum");
        if (!groups.Any(Aggregated)) return groups;
        List<FactGroup> reordered = new();
        reordered.AddRange(groups.Where(g => !Aggregated(g)));   // the entries themselves, in source order
        reordered.AddRange(groups.Where(Aggregated));            // then the named totals
        return reordered;
    }

    private static decimal? Aggregate(IEnumerable<Fact> facts, int measureIdx, decimal factor)
    {
        decimal sum = 0; bool any = false;
        foreach (var fact in facts)
        {
            var v = fact.Vals[measureIdx];
            if (v == null) continue;
            sum += v.Value; any = true;
        }
        if (!any) return null;
        return factor == 1m ? sum : sum / factor;
    }

    /// <summary>Equality over dimension-value tuples (ordinal).</summary>
    private sealed class KeyComparer : IEqualityComparer<string[]>
    {
        public static readonly KeyComparer Instance = new();
        public bool Equals(string[]? a, string[]? b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (!string.Equals(a[i], b[i], StringComparison.Ordinal)) return false;
            return true;
        }
        public int GetHashCode(string[] key)
        {
            var hash = new HashCode();
            foreach (var part in key) hash.Add(part, StringComparer.Ordinal);
            return hash.ToHashCode();
        }
    }

    // Finishing — flat versus pivoted, then the spec's sorting

    /// <summary>One result row per group, the measures as columns.</summary>
    private static TableResult Flat(SourceData data, ViewSpec spec, List<Fact> facts, Func<string, string> localize)
    {
        var groupIdx = spec.GroupBy.Select(data.DimIndex).ToArray();
        var meaIdx = spec.Measures.Select(data.MeasureIndex).ToArray();
        var factor = Units.Factor(spec.Unit);

        List<ResultColumn> cols = new();
        foreach (var dim in spec.GroupBy)
        {
            var d = data.Dimensions[data.DimIndex(dim)];
            cols.Add(new ResultColumn(d.Name, localize(d.LabelKey), KindOf(d)));
        }
        foreach (var mea in spec.Measures)
        {
            var m = data.Measures[data.MeasureIndex(mea)];
            cols.Add(ResultColumn.Number(m.Name, localize(m.LabelKey), UnitOf(m, spec), m.Family));
        }

        List<object?[]> rows = new();
        if (spec.Detail)
        {
            foreach (var fact in facts)
            {
                var row = new object?[groupIdx.Length + meaIdx.Length];
                for (int i = 0; i < groupIdx.Length; i++)
                    row[i] = Cell(cols[i].Kind, fact.Dims[groupIdx[i]], data.Dimensions[groupIdx[i]], localize);
                for (int j = 0; j < meaIdx.Length; j++)
                {
                    var v = fact.Vals[meaIdx[j]];
                    row[groupIdx.Length + j] = v is decimal d && factor != 1m ? d / factor : v;
                }
                rows.Add(row);
            }
            return Finish(new TableResult(cols, rows), spec);
        }

        var buckets = SumsLast(GroupFacts(facts, groupIdx), data);
        foreach (var bucket in buckets)
        {
            var row = new object?[groupIdx.Length + meaIdx.Length];
            for (int i = 0; i < groupIdx.Length; i++)
                row[i] = Cell(cols[i].Kind, bucket.Key[i], data.Dimensions[groupIdx[i]], localize);
            for (int j = 0; j < meaIdx.Length; j++)
                row[groupIdx.Length + j] = Aggregate(bucket.Facts, meaIdx[j], factor);
            rows.Add(row);
        }
        return Finish(new TableResult(cols, rows), spec);
    }

    /// <summary>
    /// Rows on the spine's keys and columns on the facts' own ready cells — the chart
    /// shape. Every column is built in every row, so a row with nothing in one of them
    /// still draws it; summing over groups comes for free, since each column is the sum
    /// of the facts that carry it.
    /// </summary>
    private static TableResult Pivoted(SourceData data, ViewSpec spec, List<Fact> facts,
        IReadOnlyList<string> pivotValues, Func<string, string> localize)
    {
        var pivotIdx = data.DimIndex(spec.Pivot!);
        var groupIdx = spec.GroupBy.Select(data.DimIndex).ToArray();
        var meaIdx = spec.Measures.Select(data.MeasureIndex).ToArray();
        var factor = Units.Factor(spec.Unit);
        bool single = spec.Measures.Count == 1;

        List<ResultColumn> cols = new();
        foreach (var dim in spec.GroupBy)
        {
            var d = data.Dimensions[data.DimIndex(dim)];
            cols.Add(new ResultColumn(d.Name, localize(d.LabelKey), KindOf(d)));
        }
        var pivotDim = data.Dimensions[pivotIdx];
        List<(string Value, int Measure)> colDefs = new();
        foreach (var value in pivotValues)
            for (int j = 0; j < meaIdx.Length; j++)
            {
                var m = data.Measures[meaIdx[j]];
                var name = single ? value : value + "__" + m.Name;
                var head = pivotDim.ValuesAreKeys ? localize(value) : value;
                var label = single ? head : head + " · " + localize(m.LabelKey);
                cols.Add(ResultColumn.Number(name, label, UnitOf(m, spec), m.Family));
                colDefs.Add((value, meaIdx[j]));
            }

        List<object?[]> rows = new();
        foreach (var bucket in SumsLast(GroupFacts(facts, groupIdx), data))
        {
            var row = new object?[groupIdx.Length + colDefs.Count];
            for (int i = 0; i < groupIdx.Length; i++)
                row[i] = Cell(cols[i].Kind, bucket.Key[i], data.Dimensions[groupIdx[i]], localize);
            var byColumn = bucket.Facts.ToLookup(f => f.Dims[pivotIdx] ?? string.Empty, StringComparer.Ordinal);
            for (int c = 0; c < colDefs.Count; c++)
            {
                var (value, mIdx) = colDefs[c];
                row[groupIdx.Length + c] = Aggregate(byColumn[value], mIdx, factor);
            }
            rows.Add(row);
        }
        return Finish(new TableResult(cols, rows), spec);
    }

    private static ColumnKind KindOf(DimensionDef dim) =>
        dim.Name == Catalog.Year.Name ? ColumnKind.Year : ColumnKind.Text;

    /// <summary>The unit of a CO₂e measure: tonnes when the view asks for them, otherwise kilograms. Null for anything else.</summary>
    internal static string? UnitOf(MeasureDef mea, ViewSpec spec) =>
        IsCo2(mea, spec) ? spec.Unit == "tonco2e" ? "ton CO₂e" : "kg CO₂e" : null;

    private static bool IsCo2(MeasureDef mea, ViewSpec spec) =>
        mea.Family == MeasureFamily.Co2
        || mea.Family == MeasureFamily.Money
           && spec.Filters?.Any(f => string.Equals(f.Dimension, Catalog.CostType.Name, StringComparison.OrdinalIgnoreCase)
                                     && f.Values.Count > 0
                                     && f.Values.All(v => v.StartsWith(
                                         "gwpimpact",
                                         StringComparison.OrdinalIgnoreCase)))
           == true;

    /// <summary>
    /// Decimal and integer cells order numerically — "10" after "9" rather than after "1",
    /// as their text would. Empty cells go last.
    /// </summary>
    private sealed class CellComparer : IComparer<object?>
    {
        public static readonly CellComparer Instance = new(1);
        public static readonly CellComparer Descending = new(-1);
        private readonly int _empty;
        private CellComparer(int empty) => _empty = empty;
        public int Compare(object? x, object? y)
        {
            if (x == null) return y == null ? 0 : _empty;
            if (y == null) return -_empty;
            if (x is decimal dx && y is decimal dy) return dx.CompareTo(dy);
            if (x is int ix && y is int iy) return ix.CompareTo(iy);
            if (x is IComparable cx && x.GetType() == y.GetType()) return cx.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }
    }

    /// <summary>
    /// A cell's value: years as numbers, values of key dimensions translated, other labels
    /// left exactly as stored.
    /// </summary>
    private static object? Cell(ColumnKind kind, string? raw, DimensionDef dim, Func<string, string> localize)
    {
        if (raw == null) return null;
        if (kind == ColumnKind.Year && int.TryParse(raw, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var year)) return year;
        return dim.ValuesAreKeys ? localize(raw) : raw;
    }

    /// <summary>The spec's own sort if any (first key major), then the limit.</summary>
    private static TableResult Finish(TableResult table, ViewSpec spec)
    {
        IReadOnlyList<object?[]> rows = table.Rows;

        if (spec.Sort is { Count: > 0 })
        {
            var keys = spec.Sort.Select(s => (Index: table.IndexOf(s.By), s.Desc))
                .Where(k => k.Index >= 0).ToList();
            if (keys.Count > 0)
            {
                IOrderedEnumerable<object?[]>? ordered = null;
                foreach (var (index, desc) in keys)
                    ordered = ordered == null
                        ? desc ? rows.OrderByDescending(r => r[index], CellComparer.Descending)
                               : rows.OrderBy(r => r[index], CellComparer.Instance)
                        : desc ? ordered.ThenByDescending(r => r[index], CellComparer.Descending)
                               : ordered.ThenBy(r => r[index], CellComparer.Instance);
                rows = ordered!.ToList();
            }
        }

        if (spec.Limit is int limit && rows.Count > limit) rows = rows.Take(limit).ToList();
        return table with { Rows = rows };
    }
}
