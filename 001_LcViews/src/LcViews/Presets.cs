/*
 * Builds the catalogue of built-in views, each pairing presentation settings (default mode,
 * description, chart option) with a ViewSpec that names a source table, its filters, grouping,
 * pivot, facet, measures and sort, all by names read off Catalog. Because All and Buckets are
 * expression-bodied properties, every read of All builds a new list of new definitions and
 * re-reads Catalog.CostBuckets. The shared filter and cost-type list are static fields, set once
 * when the type initialises. YearlyByAlternative and Breakdown build the shapes repeated across
 * views. ById searches All, so each lookup also rebuilds every view.
 */
namespace LcViews;

/// <summary>
/// The built-in views. Each is presentation (chart or table, number format) over a definition of
/// rows (<see cref="ViewDefinition.Spec"/>): the slice of rows to show, the dimensions to group them
/// by, the measures to summarise them by, and the one dimension whose values take their own columns.
/// </summary>
public static class Presets
{
    /// <summary>
    /// The cost buckets' measure names, taken off the model.
    /// </summary>
    private static string[] Buckets => [.. Catalog.CostBuckets.Select(m => m.Name)];

    /// <summary>
    /// Keeps only rows whose level dimension holds the value "main". It is built once and the same
    /// instance is shared by the two main-cost-group views, so Catalog.Level.Name is read a single
    /// time, at type initialisation. The gwp view builds an equal filter inline instead of reusing
    /// this one, so changing the level value here does not change gwp.
    /// </summary>
    private static readonly Filter MainLevel =
        new(Catalog.Level.Name, ["main"]);

    /// <summary>
    /// The LCC cost-type values, by declared name.
    /// </summary>
    private static readonly string[] LccCostTypeNames =
    [
        "acquire", "nonrecurringcost", "maintain", "restore", "manage", "endoflife", "supply",
        "cleaning", "income", "nonrecurringincome", "gwpprice", "residual",
    ];

    /// <summary>
    /// Every view, in the order they are offered.
    /// </summary>
    public static IReadOnlyList<ViewDefinition> All =>
    [
        new()
        {
            // The first view offered, since All's order is the order views are presented. Id and
            // Name carry the same string, as in most entries; the gwp views instead pair the id
            // "gwp" with the name "View_gwp". With no Pivot or Facet, rows are grouped only by
            // name, and each cost bucket becomes its own measure column. For example, three
            // buckets on the model give three measure columns per named row. The next view appends
            // the net present value and annuity measures after the buckets and passes those two
            // names to GroupedBar as its second list.
            Id = "maincostgroups", Name = "maincostgroups", NameIsKey = true,
            Default = ViewMode.Chart,
            Description = "Hovedposternes nutidsværdi pr. alternativ, stablet oven på hinanden.",
            Spec = new()
            {
                Source = Catalog.Postings.Name,
            Filters = [MainLevel],
            GroupBy = [Catalog.Name.Name],
                Measures = Buckets,
            },
            Option = Options.StackedBar(Catalog.Name.Name, []),
        },
        new()
        {
            Id = "maincostgroupswithnpv", Name = "maincostgroupswithnpv", NameIsKey = true, Default = ViewMode.Chart,
            Description = "Hovedposterne ved siden af hinanden. Tabellen viser desuden nutidsværdi og årsomkostning.",
            Spec = new()
            {
                Source = Catalog.Postings.Name,
               Filters = [MainLevel],
               GroupBy = [Catalog.Name.Name],
                Measures = [.. Buckets, Catalog.NetPresentValue.Name, Catalog.AnnuityValue.Name],
            },
            Option = Options.GroupedBar(
                Catalog.Name.Name, [Catalog.NetPresentValue.Name, Catalog.AnnuityValue.Name]),
        },
        new()
        {
            Id = "summednetpresentvalues", Name = "summednetpresentvalues", NameIsKey = true, Default = ViewMode.Chart,
            Description = "Akkumuleret nutidsværdi år for år, én kurve pr. alternativ. Restværdien indgår først i sidste år.",
            Spec = YearlyByAlternative("netpresentvalue", Catalog.SummedValue.Name),
            Option = Options.Line(Catalog.Year.Name, []),
        },
        Breakdown("costsbygroup", "group",
            "Omkostninger fordelt på grupper."),
        new()
        {
            Id = "costsbytag", Name = "costsbytag", NameIsKey = true, Default = ViewMode.Table,
            Description = "Omkostninger fordelt på klassifikationskoder. Vælg hvilken klassifikation der skal opdeles efter — listen er dem, projektets rækker faktisk er mærket med.",
            Parameter = Catalog.Tag.Name,
            Spec = new()
            {
                Source = Catalog.Postings.Name,
                // Rows at tag level, whichever classification.
                Filters = [new(Catalog.Level.Name, ["tag"])],
                // The code the rows are marked with, and what it names.
                GroupBy = [Catalog.Code.Name, Catalog.Name.Name],
                Pivot = Catalog.Alternative.Name,
                Measures = [Catalog.NetPresentValue.Name],
                Sort = [new SortKey(Catalog.Code.Name)],
            },
            Option = Options.GroupedBar(Catalog.Name.Name, []),
        },
        new()
        {
            Id = "npvversionstacked", Name = "npvversionstacked", NameIsKey = true,
            Default = ViewMode.Chart,
            Description = "Årets tilbagediskonterede omkostninger fordelt på hovedposter, år for år — én visning pr. alternativ. Nutidsværdien står i tabellen.",
            Spec = new()
            {
                Source = Catalog.Yearly.Name,
                Filters = [new(Catalog.CostType.Name, [..LccCostTypeNames,
                    "netpresentvalue"])],
                Facet = Catalog.Alternative.Name,
                GroupBy = [Catalog.Year.Name],
                Pivot = Catalog.CostType.Name,
                Measures = [Catalog.Value.Name], Sort = [new SortKey(Catalog.Year.Name)],
            },
            Option = Options.StackedBar(Catalog.Year.Name, ["netpresentvalue"]),
        },
        new()
        {
            Id = "criteria", Name = "criteria", NameIsKey = true,
           Default = ViewMode.Chart,
            Description =
                "Alternativernes bedømmelse pr. målsætning. Skalaen går fra -3 til +3.",
            Spec = new()
            {
                Source = Catalog.Criteria.Name,
                GroupBy = [Catalog.Criterion.Name],
               Pivot = Catalog.Alternative.Name,
                Measures = [Catalog.Score.Name],
            },
            Option = Options.GroupedBar(Catalog.Criterion.Name, []),
        },
        new()
        {
            Id = "gwp", Name = "View_gwp", NameIsKey = true, Default = ViewMode.Table,
            Description = "CO₂-ækvivalenter pr. alternativ fordelt på LCA-moduler.",
            Spec = new()
            {
                Source = Catalog.Lca.Name,
                Filters = [new(Catalog.Level.Name, ["main"])],
                GroupBy = [Catalog.Alternative.Name],
                Measures = [.. Catalog.LcaModules.Select(m => m.Name)],
            },
            Option = Options.StackedBar(Catalog.Alternative.Name, ["sum"]),
        },
        new()
        {
            Id = "gwpbycode", Name = "View_gwpbycode", NameIsKey = true, Default = ViewMode.Table,
            Description =
                "CO₂-ækvivalenter fordelt på klassifikationskoder — én tabel pr. alternativ.",
            Spec = new()
            {
                Source = Catalog.Lca.Name,
                Filters = [new(Catalog.Level.Name, ["code"])],
                Facet = Catalog.Alternative.Name,
                GroupBy = [Catalog.Name.Name],
                Measures = [.. Catalog.LcaModules.Select(m => m.Name)],
            },
            Option = Options.StackedBar(Catalog.Name.Name, ["sum"]),
        },
        new()
        {
            Id = "gwpmodulesperyear",
            Name = "View_gwpmodulesperyear", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "CO₂-ækvivalenter år for år fordelt på LCA-moduler — én tabel pr. alternativ.",
            Spec = new()
            {
                Source = Catalog.Yearly.Name,
                // The carbon cost types only.
                Filters = [new(Catalog.CostType.Name, [.. LcConstants.CostTypes.GWPSummeryList])],
                Facet = Catalog.Alternative.Name,
                GroupBy = [Catalog.Year.Name],
                Pivot = Catalog.CostType.Name,
                Measures = [Catalog.Value.Name], Sort = [new SortKey(Catalog.Year.Name)],
            },
            Option = Options.StackedBar(Catalog.Year.Name, []),
        },
        new()
        {
            Id = "gwpsummed", Name = "View_gwpsummed", NameIsKey = true,
           Default = ViewMode.Chart,
            Description =
                "Akkumuleret CO₂-ækvivalent på tværs af alle LCA-moduler, én kurve pr. alternativ.",
            Spec = new()
            {
                Source = Catalog.Yearly.Name,
               Filters = [new(Catalog.CostType.Name, [.. LcConstants.CostTypes.GWPSummeryList])],
               GroupBy = [Catalog.Year.Name],
                Pivot = Catalog.Alternative.Name,
                Measures = [Catalog.SummedValue.Name], Sort = [new SortKey(Catalog.Year.Name)],
            },
            Option = Options.Line(Catalog.Year.Name, []),
        },
        new()
        {
            Id = "summedgwpprices", Name = "View_summedgwpprices", NameIsKey = true,
           Default = ViewMode.Chart,
            Description =
                "Akkumulerede skyggepriser for CO₂-ækvivalenter, én kurve pr. alternativ.",
            Spec = YearlyByAlternative("gwpprice", Catalog.SummedValue.Name),
           Option = Options.Line(Catalog.Year.Name, []),
        },
        new()
        {
            Id = "perareaunit", Name = "perareaunit", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "Nøgletal pr. m² bruttoareal.",
            Spec = new()
            {
                Source = Catalog.Areas.Name,
               GroupBy = [Catalog.Alternative.Name],
                Measures =
                [
                    Catalog.Area.Name, Catalog.NpvPerM2.Name,
                    Catalog.AnnuityPerM2.Name, Catalog.GwpPerM2PerYear.Name,
                ],
            },
            Option = Options.GroupedBar(Catalog.Alternative.Name, []),
        },
        new()
        {
            Id = "versionscompare",
            Name = "versionscompare", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "Parvise forskelle mellem alternativerne — én matrix pr. nøgletal, hvor hver celle er rækkens alternativ minus kolonnens.",
            Spec = new()
            {
                Source = Catalog.Compare.Name,
                // A pivot of a pivot: one matrix per figure, alternative against alternative.
                Facet = Catalog.KeyFigure.Name,
                GroupBy = [Catalog.Alternative.Name],
                Pivot = Catalog.ComparedTo.Name,
                Measures = [Catalog.Difference.Name, Catalog.DifferencePercent.Name],
            },
            Option = Options.DivergingBar(Catalog.Alternative.Name, [Catalog.DifferencePercent.Name]),
        },
        new()
        {
            Id = "keyfigures", Name = "keyfigures", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "Alternativernes nøgletal side om side — nutidsværdi, årsomkostning, pr. m², GWP og skyggepris — med afstanden til det bedste alternativ.",
            Spec = new()
            {
                Source = Catalog.KeyFigures.Name,
               GroupBy = [Catalog.KeyFigure.Name],
                Pivot = Catalog.Alternative.Name,
                Measures = [Catalog.Value.Name, Catalog.DifferenceFromBest.Name],
            },
        },
        new()
        {
            Id = "prerequisites", Name = "prerequisites", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "Kalkulationsrente og prisudviklinger, som hvert alternativ er beregnet med.",
            Spec = new()
            {
                Source = Catalog.Prerequisites.Name,
               GroupBy = [Catalog.Rate.Name],
               Pivot = Catalog.Alternative.Name,
                Measures = [Catalog.RateValue.Name],
            },
        },
        new()
        {
            Id = "costsbyrows", Name = "costsbyrows", NameIsKey = true,
            Default = ViewMode.Table,
            Description =
                "Indtastningen linje for linje — hver bygningsdel med sine anskaffelses-, vedligeholds- og udskiftningslinjer. Én tabel pr. alternativ.",
            Spec = new()
            {
                Source = Catalog.Rows.Name,
                Facet = Catalog.Alternative.Name, Detail = true,
                GroupBy =
                [
                    Catalog.Group.Name, Catalog.Row.Name, Catalog.LineType.Name,
                    Catalog.Variant.Name, Catalog.Unit.Name,
                ],
                Measures =
                [
                    Catalog.Amount.Name, Catalog.UnitPrice.Name, Catalog.Sum.Name,
                    Catalog.Lifetime.Name, Catalog.Interval.Name, Catalog.Percent.Name,
                    Catalog.OccurrenceCost.Name,
                    Catalog.NetPresentValue.Name,
                ],
            },
        },
    ];

    /// <summary>
    /// One cost type by year, one series per alternative, for the summed views.
    /// </summary>
    private static ViewSpec YearlyByAlternative(string costType, string measure) =>
        new()
        {
            Source = Catalog.Yearly.Name,
            Filters = [new(Catalog.CostType.Name, [costType])],
            GroupBy = [Catalog.Year.Name],
            Pivot = Catalog.Alternative.Name,
            Measures = [measure], Sort = [new SortKey(Catalog.Year.Name)],
        };

    /// <summary>
    /// A view down one level of the cost structure, with one column per alternative.
    /// </summary>
    private static ViewDefinition Breakdown(string id, string level, string description) =>
        new()
        {
            Id = id, Name = id, NameIsKey = true, Default = ViewMode.Table, Description = description,
            Spec = new()
            {
                Source = Catalog.Postings.Name,
                Filters = [new(Catalog.Level.Name, [level])],
                GroupBy = [Catalog.Name.Name],
                Pivot = Catalog.Alternative.Name,
               Measures = [Catalog.NetPresentValue.Name],
            },
            Option = Options.GroupedBar(Catalog.Name.Name, []),
        };

    /// <summary>
    /// Looks a view up by id, matching without regard to case, so "GWP" finds the view whose Id is
    /// "gwp". Every successful call returns a newly built definition, never one shared with other
    /// callers. If two entries ever had ids equal apart from case, the earlier one in All would win
    /// and the later could not be reached by id. An unknown id gives null, the same as a null id.
    /// </summary>
    public static ViewDefinition? ById(string? id)
    {
        // Returning here means a null id never causes All to be built. The comparison below would
        // only report no match for it anyway.
        if (id is null)
            return null;

        // OrdinalIgnoreCase compares characters without culture rules. This keeps the match
        // independent of the current culture for these lower-case ASCII ids. FirstOrDefault stops
        // at the first hit in presentation order and yields null when nothing matches.
        return All.FirstOrDefault(v => string.Equals(v.Id, id, StringComparison.OrdinalIgnoreCase));
    }
}
