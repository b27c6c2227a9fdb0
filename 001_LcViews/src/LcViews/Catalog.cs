/*
 * Defines every dimension and measure as a shared static object, groups some measures into arrays,
 * and combines them into the source definitions. Each source holds a name, a label key, a Danish
 * usage text, and the dimensions and measures it offers. Sources lists all nine sources, and
 * Source(name) looks one up by name. Static fields initialize in the order they appear in the
 * file, so every definition must stay above the arrays and sources that use it. Levels holds the
 * level strings that the postings source filters on.
 */
using System.Collections.Generic;
using System.Linq;

namespace LcViews;

/// <summary>Every dimension and measure, and the sources they can be read from.</summary>
public static class Catalog {
    // ==== Dimensions ======================================================

    public static readonly DimensionDef Alternative = new("alternative", "Label_Alternative", IsLabel: false);
    /// <summary>
    /// Among these dimensions, IsLabel is true only for Level, CostType, LineType and KeyFigure.
    /// </summary>
    public static readonly DimensionDef Level = new("level", "Label_Level", IsLabel: true);
    public static readonly DimensionDef Code = new("code", "Label_Code", IsLabel: false);
    public static readonly DimensionDef Name = new("name", "Label_Name", IsLabel: false);
    public static readonly DimensionDef CostType = new("costType", "Label_CostType", IsLabel: true);
    public static readonly DimensionDef Year = new("year", "Label_Year", IsLabel: false);
    public static readonly DimensionDef RowKind = new("rowKind", "Label_RowKind", IsLabel: false);
    public static readonly DimensionDef Tag = new("tag", "Label_Tag", IsLabel: false);
    public static readonly DimensionDef Module = new("module", "Label_Module", IsLabel: false);
    public static readonly DimensionDef Group = new("group", "Label_Group", IsLabel: false);
    public static readonly DimensionDef Row = new("row", "Label_Row", IsLabel: false);
    /// <summary>
    /// The field, the key "lineType" and the label key "Label_Type" do not share one stem, so
    /// search for all three when renaming.
    /// </summary>
    public static readonly DimensionDef LineType = new("lineType", "Label_Type", IsLabel: true);
    public static readonly DimensionDef Variant = new("variant", "Label_Variant", IsLabel: false);
    public static readonly DimensionDef Unit = new("unit", "Label_Unit", IsLabel: false);
    public static readonly DimensionDef Comment = new("comment", "Label_Comment", IsLabel: false);
    public static readonly DimensionDef Criterion = new("criterion", "Label_Criterion", IsLabel: false);
    public static readonly DimensionDef Rate = new("rate", "Label_Rate", IsLabel: false);
    public static readonly DimensionDef KeyFigure = new("keyFigure", "Label_KeyFigure", IsLabel: true);
    public static readonly DimensionDef ComparedTo = new("comparedTo", "Label_ComparedTo", IsLabel: false);

    // ==== Measures ========================================================

    public static readonly MeasureDef Acquire = new("acquire", "acquire", MeasureFamily.Money);
    public static readonly MeasureDef NonRecurringCost = new("nonRecurringCost", "nonrecurringcost", MeasureFamily.Money);
    public static readonly MeasureDef Maintain = new("maintain", "maintain", MeasureFamily.Money);
    public static readonly MeasureDef Restore = new("restore", "restore", MeasureFamily.Money);
    public static readonly MeasureDef Manage = new("manage", "manage", MeasureFamily.Money);
    public static readonly MeasureDef EndOfLife = new("endOfLife", "endoflife", MeasureFamily.Money);
    public static readonly MeasureDef Supply = new("supply", "supply", MeasureFamily.Money);
    public static readonly MeasureDef Cleaning = new("cleaning", "cleaning", MeasureFamily.Money);
    public static readonly MeasureDef Income = new("income", "income", MeasureFamily.Money);
    public static readonly MeasureDef NonRecurringIncome = new("nonRecurringIncome", "nonrecurringincome", MeasureFamily.Money);
    public static readonly MeasureDef GwpPrice = new("gwpPrice", "gwpprice", MeasureFamily.Money);
    public static readonly MeasureDef Residual = new("residual", "residual", MeasureFamily.Money);
    public static readonly MeasureDef NetPresentValue = new("netPresentValue", "NetPresentValue", MeasureFamily.Money);
    public static readonly MeasureDef AnnuityValue = new("annuityValue", "Label_AnnuityValue", MeasureFamily.Money);

    /// <summary>
    /// The array holds twelve entries in this fixed order. The fields above must be declared before
    /// it, or the array would capture nulls during static initialization.
    /// </summary>
    public static readonly MeasureDef[] CostBuckets = [
        Acquire, NonRecurringCost, Maintain, Restore, Manage, EndOfLife,
        Supply, Cleaning, Income, NonRecurringIncome, GwpPrice, Residual,
    ];

    /// <summary>
    /// Concat builds a new 14-element array: the twelve buckets followed by NetPresentValue and
    /// AnnuityValue. It must stay below CostBuckets, because Concat on a still-null field throws
    /// during type initialization.
    /// </summary>
    public static readonly MeasureDef[] LccMeasures =
        CostBuckets.Concat([NetPresentValue, AnnuityValue]).ToArray();

    /// <summary>
    /// These objects are shared. Yearly uses both Value and SummedValue, and KeyFigures uses Value
    /// again.
    /// </summary>
    public static readonly MeasureDef Value = new("value", "Label_Value", MeasureFamily.Money);
    public static readonly MeasureDef SummedValue = new("summedValue", "Label_SummedValue", MeasureFamily.Money);

    /// <summary>
    /// These eleven measures exist only inside this array. The last one is named "sum", the same
    /// name as the Sum measure declared further down. That is a separate Co2 object, and the two
    /// never share a source: this one is in Lca, and Sum is in Rows.
    /// </summary>
    public static readonly MeasureDef[] LcaModules = [
        new MeasureDef("a1_3", "Module_A1_3", MeasureFamily.Co2),
        new MeasureDef("b2", "Module_B2", MeasureFamily.Co2),
        new MeasureDef("b4", "Module_B4", MeasureFamily.Co2),
        new MeasureDef("b6", "Module_B6", MeasureFamily.Co2),
        new MeasureDef("b7", "Module_B7", MeasureFamily.Co2),
        new MeasureDef("c1", "Module_C1", MeasureFamily.Co2),
        new MeasureDef("c2", "Module_C2", MeasureFamily.Co2),
        new MeasureDef("c3", "Module_C3", MeasureFamily.Co2),
        new MeasureDef("c4", "Module_C4", MeasureFamily.Co2),
        new MeasureDef("d", "Module_D", MeasureFamily.Co2),
        new MeasureDef("sum", "Label_SumPlain", MeasureFamily.Co2),
    ];

    /// <summary>
    /// These four measures make up the whole measure list of Areas.
    /// </summary>
    public static readonly MeasureDef Area = new("area", "area", MeasureFamily.Area);
    public static readonly MeasureDef NpvPerM2 = new("npvPerM2", "netpresentvalueperm2", MeasureFamily.Money);
    public static readonly MeasureDef AnnuityPerM2 = new("annuityPerM2", "annuityvalueperm2", MeasureFamily.Money);
    public static readonly MeasureDef GwpPerM2PerYear = new("gwpPerM2PerYear", "gwpperm2peryear", MeasureFamily.Co2);

    /// <summary>
    /// Rows is the only source that uses these measures, and they mix the Count, Money and Ratio
    /// families.
    /// </summary>
    public static readonly MeasureDef Amount = new("amount", "Label_Amount", MeasureFamily.Count);
    public static readonly MeasureDef UnitPrice = new("unitPrice", "Label_Unitprice", MeasureFamily.Money);
    public static readonly MeasureDef Sum = new("sum", "Label_Sum", MeasureFamily.Money);
    public static readonly MeasureDef Lifetime = new("lifetime", "Label_Lifetime", MeasureFamily.Count);
    public static readonly MeasureDef Interval = new("interval", "Label_Interval", MeasureFamily.Count);
    public static readonly MeasureDef Percent = new("percent", "Label_Percent", MeasureFamily.Ratio);
    public static readonly MeasureDef OccurrenceCost = new("occurrenceCost", "Label_OccurrenceCost", MeasureFamily.Money);
    public static readonly MeasureDef Frequency = new("frequency", "Label_Frequency", MeasureFamily.Count);
    public static readonly MeasureDef Score = new("score", "Label_Score", MeasureFamily.Ratio);
    public static readonly MeasureDef Weight = new("weight", "Label_Weight", MeasureFamily.Ratio);
    /// <summary>
    /// RateValue reuses Percent's label key "Label_Percent" but has its own name, so the two stay
    /// distinct when looked up by name.
    /// </summary>
    public static readonly MeasureDef RateValue = new("rateValue", "Label_Percent", MeasureFamily.Ratio);

    // The comparison measures.
    public static readonly MeasureDef Difference = new("difference", "Label_Difference", MeasureFamily.Money);
    /// <summary>
    /// Only Compare uses this measure and Difference.
    /// </summary>
    public static readonly MeasureDef DifferencePercent = new("differencePercent", "Label_DifferencePercent", MeasureFamily.Ratio);
    /// <summary>
    /// Only KeyFigures uses this measure.
    /// </summary>
    public static readonly MeasureDef DifferenceFromBest = new("differenceFromBest", "Label_DifferenceFromBest", MeasureFamily.Money);

    // ==== Sources =========================================================

    public static readonly SourceDef Postings = new("postings", "Label_Source_Postings",
        "Én række pr. alternativ og pr. post på et valgt niveau: 'main' for alternativets hovedtal, 'group' for grupper, 'tag' for opdeling efter klassifikationskode. Measures er nutidsværdier pr. omkostningsart. Filtrér altid på 'level', på 'tag' når level = tag, og på rowKind = item hvis sumrækken ikke skal med.",
        [Alternative, Level, Tag, Code, Name, RowKind], LccMeasures);

    /// <summary>
    /// By its text, value is the year's amount and summedValue is the running total. For example,
    /// amounts of 100 and 50 in two years give summedValue 100, then 150.
    /// </summary>
    public static readonly SourceDef Yearly = new("yearly", "Label_Source_Yearly",
        "Én række pr. alternativ, omkostningsart og år. 'value' er årets beløb, 'summedValue' er akkumuleret til og med året.",
        [Alternative, CostType, Year], [Value, SummedValue]);

    /// <summary>
    /// The eleven LcaModules serve as this source's measures, so its rows carry Co2 values and no
    /// money.
    /// </summary>
    public static readonly SourceDef Lca = new("lca", "Label_Source_Lca",
        "CO₂-ækvivalenter pr. alternativ og pr. LCA-modul (A1-3, B2, B4, B6, B7, C1-C4, D). Filtrér på 'level' for hovedtal eller kodeopdeling.",
        [Alternative, Level, Code, Name, RowKind], LcaModules);

    /// <summary>
    /// Alternative is the only dimension, so each alternative has one row.
    /// </summary>
    public static readonly SourceDef Areas = new("areas", "Label_Source_Areas",
        "Én række pr. alternativ med bruttoareal og de arealbaserede nøgletal.",
        [Alternative], [Area, NpvPerM2, AnnuityPerM2, GwpPerM2PerYear]);

    /// <summary>
    /// The text asks callers to set detail = true because the lines are different kinds of things.
    /// NetPresentValue, AnnuityValue and GwpPrice here are the same objects as in Postings' measure
    /// list.
    /// </summary>
    public static readonly SourceDef Rows = new("rows", "Label_Source_Rows",
        "Selve indtastningen linje for linje: hver bygningsdel og under den dens anskaffelses-, vedligeholds- og udskiftningslinjer. Brug detail = true — linjerne er forskellige slags ting og må ikke lægges sammen.",
        [Alternative, Group, Row, LineType, Variant, Code, Unit, Comment],
        [Amount, UnitPrice, Sum, Lifetime, Interval, Percent,
         OccurrenceCost, Frequency, NetPresentValue, AnnuityValue, GwpPrice]);

    /// <summary>
    /// Rows are keyed by alternative and criterion, with score and weight as Ratio measures.
    /// </summary>
    public static readonly SourceDef Criteria = new("criteria", "Label_Source_Criteria",
        "Alternativernes bedømmelse pr. målsætning: score og vægt.",
        [Alternative, Criterion], [Score, Weight]);

    /// <summary>
    /// RateValue is the only measure, and the Rate dimension tells which rate each row holds.
    /// </summary>
    public static readonly SourceDef Prerequisites = new("prerequisites", "Label_Source_Prerequisites",
        "Kalkulationsrente og prisudviklinger pr. alternativ, i procent.",
        [Alternative, Rate], [RateValue]);

    /// <summary>
    /// Alternative-vs-alternative differences. One row per key figure and per
    /// ordered pair of alternatives, with the difference — this one minus the
    /// one compared to — already worked out.
    /// </summary>
    public static readonly SourceDef Compare = new("compare", "Label_Source_Compare",
        "Parvise forskelle mellem alternativerne: én række pr. nøgletal og pr. par af alternativer, hvor 'difference' er alternativets værdi minus det sammenlignede alternativs. Facetér på 'keyFigure' for én matrix pr. nøgletal.",
        [Alternative, KeyFigure, ComparedTo], [Difference, DifferencePercent]);

    /// <summary>
    /// The key figures side by side: one row per alternative and figure.
    /// </summary>
    public static readonly SourceDef KeyFigures = new("keyfigures", "Label_Source_KeyFigures",
        "Alternativernes nøgletal side om side: én række pr. alternativ og pr. nøgletal (nutidsværdi, årsomkostning, pr. m², GWP, skyggepris, areal). 'value' er tallet, 'differenceFromBest' er afstanden til det bedste alternativs tal. Pivotér på 'alternative' for en kolonne pr. alternativ.",
        [Alternative, KeyFigure], [Value, DifferenceFromBest]);

    /// <summary>
    /// The list must stay below all nine source fields; otherwise it would capture null entries.
    /// Its order is the order in which Source searches.
    /// </summary>
    public static readonly IReadOnlyList<SourceDef> Sources =
        [Postings, Yearly, Lca, Areas, Rows, Criteria, Prerequisites, Compare, KeyFigures];

    /// <summary>
    /// A null name returns null before the search starts. Otherwise the name is compared ordinally
    /// without regard to case, so "Yearly" and "YEARLY" both find Yearly. An unknown or empty name
    /// returns null. If two sources shared a name, FirstOrDefault would return the earlier one in
    /// Sources.
    /// </summary>
    public static SourceDef? Source(string name) =>
        name == null ? null : Sources.FirstOrDefault(s =>
            string.Equals(s.Name, name, System.StringComparison.OrdinalIgnoreCase));
}

/// <summary>Levels of the `postings` source.</summary>
public static class Levels {
  public const string Main = "main";
  public const string Group = "group";
  public const string Tag = "tag";
  public const string CostCode = "code";
  /// <summary>
  /// All repeats the literals instead of referring to Main, Group and Tag, so any change to those
  /// constants must be made here as well. CostCode ("code") is not part of All.
  /// </summary>
  public static readonly IReadOnlyList<string> All = ["main", "group", "tag"];
}
