/*
 * Four view sources that flatten each version of a project into facts, each fact holding one
 * string per dimension and one nullable decimal per measure, placed in the order of the source's
 * definition. PostingsSource emits main, group and tag rows from postings results. RowsSource
 * emits one fact per row posting, CriteriaSource one per criterion, and PrerequisitesSource one
 * per used development rate and version. A version lacking the results a source needs adds no
 * facts. Each Read returns its definition's dimensions and measures together with the collected
 * facts, and PostingsSource.IndexOf is shared by the other sources to find dimension slots.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace LcViews;

public sealed class PostingsSource : IViewSource
{
    public SourceDef Definition => Catalog.Postings;

    /// <summary>
    /// Dimension slots are resolved once before the loop, so every fact's array follows the
    /// definition's order. The Tag slot is written only for tag rows and stays null on main and
    /// group rows.
    /// </summary>
    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        int iAlternative = IndexOf(dims, Catalog.Alternative);
        int iLevel = IndexOf(dims, Catalog.Level);
        int iTag = IndexOf(dims, Catalog.Tag);
        int iCode = IndexOf(dims, Catalog.Code);
        int iName = IndexOf(dims, Catalog.Name);
        int iRowKind = IndexOf(dims, Catalog.RowKind);
        // One label cache serves the whole read, so a tag's system is looked up at most once
        // across all versions.
        var labels = new CodeLabels(project);

        foreach (LcVersion version in versions)
        {
            LcResults? results = version.Results;
            if (results == null) continue;

            // The alternative is the version's Label, else its Name, else an empty string. It tags
            // every fact from this version.
            string alternative = version.Label ?? version.Name ?? string.Empty;

            // The single main posting is emitted with its Name defaulted to the alternative. A
            // null main posting or a null group selection emits nothing.
            Emit("main", One(results.PostingsLcc, alternative));
            Emit("group", Lcc(results.CostByGroupResults));
            EmitTags(version, alternative);

            // The local function captures dims, facts and the current alternative. A row is marked
            // Sum when its name is "Sum" or its localized form, ignoring case, and Item otherwise.
            void Emit(string level, IEnumerable<LccPostings>? postings)
            {
                if (postings == null) return;
                foreach (LccPostings p in postings)
                {
                    var dimsValues = new string?[dims.Count];
                    dimsValues[iAlternative] = alternative;
                    dimsValues[iLevel] = level;
                    dimsValues[iCode] = p.Code;
                    dimsValues[iName] = p.Name;
                    dimsValues[iRowKind] = IsSum(p.Name) ? RowKinds.Sum : RowKinds.Item;
                    facts.Add(new Fact { Dims = dimsValues, Vals = Values(p, measures) });
                }
            }
        }

        return new SourceData(dims, measures, facts);

        // Tag grain from each row's attribute children — no rollup
        // recomputed here. A child with no Code is skipped.
        void EmitTags(LcVersion version, string alternative)
        {
            // Each flat row's own PostingsLcc is reused for every attribute child, so all tag
            // facts from one row carry identical measure values. Rows without results or without
            // attribute children are skipped.
            foreach (LcNode tagNode in version.FlatRows)
            {
                var tag = tagNode.Results?.PostingsLcc;
                if (tag == null || tagNode.Attributes?.Children == null) continue;

                foreach (LcNode attrNode in tagNode.Attributes.Children)
                {
                    if (string.IsNullOrEmpty(attrNode.Code)) continue;
                    string? tagName = attrNode.Name;
                    // A child with a Code but no Name is skipped as well, because the name becomes
                    // the Tag value and selects the system used for labelling.
                    if (tagName == null) continue;

                    var dimsValues = new string?[dims.Count];
                    dimsValues[iAlternative] = alternative;
                    dimsValues[iLevel] = "tag";
                    dimsValues[iTag] = tagName;
                    dimsValues[iCode] = attrNode.Code;
                    // The Name slot shows the code followed by its system label, for example code
                    // "21" with label "Walls" gives "21 Walls".
                    dimsValues[iName] = labels.LabelFor(tagName, attrNode.Code!);
                    dimsValues[iRowKind] = RowKinds.Item;
                    facts.Add(new Fact { Dims = dimsValues, Vals = Values(tag, measures) });
                }
            }
        }
    }

    /// <summary>
    /// Internal access to the same sum test, so code outside this class classifies names the same
    /// way.
    /// </summary>
    internal static bool IsSumName(string? name) => IsSum(name);
    /// <summary>
    /// Null is never a sum. Both comparisons ignore case.
    /// </summary>
    private static bool IsSum(string? name) =>
        name != null && (name.Equals("Sum", System.StringComparison.OrdinalIgnoreCase) ||
                            name.Equals(LcNode.Localize("Sum"), System.StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns null when the selection or its Postings is null. Otherwise it keeps only the
    /// LccPostings entries and drops items of any other type.
    /// </summary>
    private static IEnumerable<LccPostings>? Lcc(LcSelection? selection) =>
        selection?.Postings is { } postings ? postings.OfType<LccPostings>() : null;

    /// <summary>
    /// The `with` expression builds a new record, so the project's posting keeps its own Name. Only
    /// the emitted copy gets the alternative when Name is null.
    /// </summary>
    private static IEnumerable<LccPostings>? One(LccPostings? postings, string alternative) =>
        postings is null ? null : new[] { postings with { Name = postings.Name ?? alternative } };


    /// <summary>
    /// Builds the measure array in definition order. A measure name that Value does not recognise
    /// stays null.
    /// </summary>
    private static decimal?[] Values(LccPostings p, IReadOnlyList<MeasureDef> measures)
    {
        var result = new decimal?[measures.Count];
        for (int i = 0; i < measures.Count; i++) result[i] = Value(p, measures[i].Name);
        return result;
    }

    /// <summary>
    /// Names must match exactly, including case. Any other name gives null.
    /// </summary>
    private static decimal? Value(LccPostings p, string measure) => measure switch
    {
        "acquire" => p.Acquire,
        "nonRecurringCost" => p.NonRecurringCost,
        "maintain" => p.Maintain,
        "restore" => p.Restore,
        "manage" => p.Manage,
        "endOfLife" => p.EndOfLife,
        "supply" => p.Supply,
        "cleaning" => p.Cleaning,
        "income" => p.Income,
        "nonRecurringIncome" => p.NonRecurringIncome,
        "gwpPrice" => p.GwpPrice,
        "residual" => p.Residual,
        "netPresentValue" => p.NetPresentValue,
        "annuityValue" => p.AnnuityValue,
        _ => null,
    };

    /// <summary>
    /// Matches on Name with ordinal, case-sensitive equality and returns -1 when the dimension is
    /// absent, unlike SourceData.DimIndex, which ignores case.
    /// </summary>
    internal static int IndexOf(IReadOnlyList<DimensionDef> dims, DimensionDef dim)
    {
        for (int i = 0; i < dims.Count; i++)
            if (dims[i].Name == dim.Name) return i;
        return -1;
    }

    /// <summary>
    /// Resolves a tag's system by name from the project's systems tree,
    /// caching lookups, and labels a code with that system's label for it.
    /// </summary>
    private sealed class CodeLabels
    {
        private readonly LcProject project;
        /// <summary>
        /// Caches null results too, so a tag without a matching system is not searched again.
        /// </summary>
        private readonly Dictionary<string, LcSystem?> _systems;

        public CodeLabels(LcProject project)
        {
            this.project = project;
            _systems = new Dictionary<string, LcSystem?>();
        }

        public string LabelFor(string tag, string code)
        {
            // On a cache miss the lookup result is stored, even when the child is missing or is
            // not an LcSystem.
            if (!_systems.TryGetValue(tag, out LcSystem? system))
                _systems[tag] = system = project.Systems?.GetChildByName(tag) as LcSystem;

            string? label = system?.GetByCode(code)?.Label;
            // An empty or missing label leaves just the code, for example "21".
            return string.IsNullOrEmpty(label) ? code : $"{code} {label}";
        }
    }
}

public sealed class RowsSource : IViewSource
{
    public SourceDef Definition => Catalog.Rows;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        int iAlternative = PostingsSource.IndexOf(dims, Catalog.Alternative);
        int iGroup = PostingsSource.IndexOf(dims, Catalog.Group);
        int iRow = PostingsSource.IndexOf(dims, Catalog.Row);
        int iType = PostingsSource.IndexOf(dims, Catalog.LineType);
        int iVariant = PostingsSource.IndexOf(dims, Catalog.Variant);
        int iCode = PostingsSource.IndexOf(dims, Catalog.Code);
        int iUnit = PostingsSource.IndexOf(dims, Catalog.Unit);
        int iComment = PostingsSource.IndexOf(dims, Catalog.Comment);

        foreach (LcVersion version in versions)
        {
            // Only LcRowPostings entries are kept. A version with no row results at any level of
            // this chain is skipped.
            IEnumerable<LcRowPostings>? rows = version.Results?.CostbyRowsResults?.Postings?.OfType<LcRowPostings>();
            if (rows == null) continue;

            string alternative = version.Label ?? version.Name ?? string.Empty;
            // Reset for each version. A row with an empty label takes the last non-empty label
            // seen before it, and rows before the first labelled one keep null.
            string? inheritedLabel = null;
            foreach (LcRowPostings row in rows)
            {
                if (!string.IsNullOrEmpty(row.Label)) inheritedLabel = row.Label;

                // The group is derived from the version tree: the LcGroup
                // holding a row with this label.
                var dimsValues = new string?[dims.Count];
                dimsValues[iAlternative] = alternative;
                // GroupOf walks the version tree again for every row, using the inherited label
                // rather than the row's own.
                dimsValues[iGroup] = GroupOf(version, inheritedLabel);
                dimsValues[iRow] = inheritedLabel;
                dimsValues[iType] = row.Type;
                dimsValues[iVariant] = row.Variant;
                // "Code": SfB first, falling back through the other
                // classification codes.
                dimsValues[iCode] = row.SfB ?? row.BOSSINF ?? row.BIMTypeCode ?? row.Forvaltningsklassifikation;
                dimsValues[iUnit] = row.Units;
                dimsValues[iComment] = row.Description;

                var vals = new decimal?[measures.Count];
                // Measures map by exact, case-sensitive name. Unknown names stay null.
                for (int i = 0; i < measures.Count; i++)
                    vals[i] = measures[i].Name switch
                    {
                        "amount" => row.Amount,
                        "unitPrice" => row.UnitPrice,
                        "sum" => row.Sum,
                        "lifetime" => row.Lifetime,
                        "interval" => row.Interval,
                        "percent" => row.Percent,
                        "occurrenceCost" => row.OccurenceCost,
                        "frequency" => row.Frequency,
                        "netPresentValue" => row.NetPresentValue,
                        "annuityValue" => row.AnnuityValue,
                        "gwpPrice" => row.GwpPrice,
                        _ => null,
                    };

                facts.Add(new Fact { Dims = dimsValues, Vals = vals });
            }
        }

        return new SourceData(dims, measures, facts);
    }

    /// <summary>
    /// Returns the Label, else the Name, of the first direct LcGroup child whose flat rows include
    /// a row with exactly this label. It returns null when the label is null or no group matches.
    /// </summary>
    private static string? GroupOf(LcVersion version, string? rowLabel)
    {
        if (rowLabel == null) return null;

        foreach (LcNode child in version.Children.Where(c => c is LcGroup))
        {
            if (child.FlatRows.Any(r => r.Label == rowLabel))
                return child.Label ?? child.Name;
        }
        return null;
    }
}

public sealed class CriteriaSource : IViewSource
{
    public SourceDef Definition => Catalog.Criteria;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        // Score and Weight positions are found by name, so the definition may list them in any
        // order.
        int iScore = measures.ToList().FindIndex(m => m.Name == Catalog.Score.Name);
        int iWeight = measures.ToList().FindIndex(m => m.Name == Catalog.Weight.Name);

        foreach (LcVersion version in versions)
        {
            IEnumerable<LcNode>? criteria = version.Criteria?.Children;
            if (criteria == null) continue;

            string alternative = version.Label ?? version.Name ?? string.Empty;

            // Only LcCriterion children count. Dims are built positionally: the alternative goes
            // first, then the criterion's Label or Name.
            foreach (LcNode node in criteria.Where(c => c is LcCriterion))
            {
                var vals = new decimal?[measures.Count];
                vals[iScore] = node.Amount;
                vals[iWeight] = node.Value;
                facts.Add(new Fact { Dims = new string?[] { alternative, node.Label ?? node.Name }, Vals = vals });
            }
        }

        return new SourceData(dims, measures, facts);
    }
}

public sealed class PrerequisitesSource : IViewSource
{
    public SourceDef Definition => Catalog.Prerequisites;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        var developmentSets = project.DevelopmentSets?.Children;
        // With no development sets the source returns its definition and an empty fact list.
        if (developmentSets == null || developmentSets.Count <= 0)
            return new SourceData(dims, measures, facts);

        // Only the development rates that some row of the project refers to.
        HashSet<string> usedRates = project.Versions.FlatsUnfiltered
            .GroupBy(x => x.Indexdevelopment)
            .Select(g => g.First().Indexdevelopment)
            .ToHashSet();
        // Candidate rates come only from the first development set's children, and their order
        // fixes the order of facts within each version.
        List<LcNode> rates = developmentSets[0].Children.Where(c => usedRates.Contains(c.Name)).ToList();

        foreach (LcVersion version in versions)
        {
            // Each version uses the development set named by its DevelopmentSet. It is skipped
            // when no such child exists or the child is not an LcDevelopmentSet.
            if (project.DevelopmentSets.GetChildByName(version.DevelopmentSet) is not LcDevelopmentSet developmentSet) continue;

            string alternative = version.Label ?? version.Name ?? string.Empty;

            foreach (LcNode rate in rates)
            {
                if (developmentSet.GetChildByName(rate.Name) is not LcDevelopment development) continue;

                // Only the first child's Value is used. A rate whose development is missing, or
                // whose first child has no value, adds no fact.
                decimal? value = development.Children.FirstOrDefault()?.Value;
                if (value.HasValue)
                    facts.Add(new Fact { Dims = new string?[] { alternative, rate.Label ?? rate.Name }, Vals = new decimal?[] { value.Value } });
            }
        }

        return new SourceData(dims, measures, facts);
    }
}
