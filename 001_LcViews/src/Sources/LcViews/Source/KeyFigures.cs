using System;
using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace LcViews;

/// <summary>
/// The key figures of the alternatives side by side: one row per alternative and figure, with the
/// figure's value and its distance to the best alternative's value.
/// </summary>
public sealed class KeyFiguresSource : IViewSource
{
    public SourceDef Definition => Catalog.KeyFigures;

    /// <summary>
    /// One key figure: its key (a translation key, the value of the keyFigure dimension), and which way is
    /// better — up (net values: costs count negative), down (CO₂e), or neither (the area).
    /// </summary>
    internal sealed record Figure(string Key, int Better, Func<LcResults, decimal?> Read);

    internal static readonly Figure[] Figures =
    [
        new("NetPresentValue", +1, r => r.PostingsLcc?.NetPresentValue),
        new("AnnuityValue", +1, r => r.PostingsLcc?.AnnuityValue),
        new("NetpresentValuePerM2", +1, r => r.PostingsLcc == null ? null : r.NetpresentValuePerM2),
        new("AnnuityValuePerM2", +1, r => r.PostingsLcc == null ? null : r.AnnuityValuePerM2),
        new("CO2Total", -1, r => r.PostingsLca?.Sum),
        new("GwpPerM2PerYear", -1, r => r.Gwp2PerM2PerYear),
        new("GwpPrice", +1, r => r.PostingsLcc?.GwpPrice),
        new("Area", 0, r => r.OwnerGrossFloorArea),
    ];

    /// <summary>The value of every figure for every alternative that has results: (alternative, figure, value).</summary>
    internal static List<(string Alternative, Figure Figure, decimal? Value)> Values(IReadOnlyList<LcVersion> versions)
    {
        List<(string, Figure, decimal?)> values = [];
        foreach (LcVersion version in versions)
        {
            LcResults? results = version.Results;
            if (results?.PostingsLcc == null) continue;
            string alternative = version.Label ?? version.Name ?? string.Empty;
            foreach (Figure figure in Figures)
                values.Add((alternative, figure, figure.Read(results)));
        }
        return values;
    }

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();
        int iValue = measures.ToList().FindIndex(m => m.Name == Catalog.Value.Name);
        int iFromBest = measures.ToList().FindIndex(m => m.Name == Catalog.DifferenceFromBest.Name);

        var values = Values(versions);
        foreach (Figure figure in Figures)
        {
            var known = values.Where(v => v.Figure == figure && v.Value.HasValue).Select(v => v.Value!.Value).ToList();
            decimal? best = figure.Better == 0 || known.Count == 0 ? null
                : figure.Better > 0 ? known.Max() : known.Min();

            foreach (var (alternative, _, value) in values.Where(v => v.Figure == figure))
            {
                var vals = new decimal?[measures.Count];
                vals[iValue] = value;
                vals[iFromBest] = value.HasValue && best.HasValue ? Math.Abs(value.Value - best.Value) : null;
                facts.Add(new Fact { Dims = new string?[] { alternative, figure.Key }, Vals = vals });
            }
        }

        return new SourceData(dims, measures, facts);
    }
}

/// <summary>
/// Alternative against alternative: one row per key figure and ordered pair of different alternatives,
/// 'difference' being the alternative's value minus the compared one's, and 'differencePercent' that
/// difference in percent of the compared one's value (none when that is zero).
/// </summary>
public sealed class CompareSource : IViewSource
{
    public SourceDef Definition => Catalog.Compare;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();
        int iAlternative = PostingsSource.IndexOf(dims, Catalog.Alternative);
        int iKeyFigure = PostingsSource.IndexOf(dims, Catalog.KeyFigure);
        int iComparedTo = PostingsSource.IndexOf(dims, Catalog.ComparedTo);
        int iDifference = measures.ToList().FindIndex(m => m.Name == Catalog.Difference.Name);
        int iPercent = measures.ToList().FindIndex(m => m.Name == Catalog.DifferencePercent.Name);

        var values = KeyFiguresSource.Values(versions);
        foreach (KeyFiguresSource.Figure figure in KeyFiguresSource.Figures)
        {
            var ofFigure = values.Where(v => v.Figure == figure).ToList();
            for (int a = 0; a < ofFigure.Count; a++)
                for (int b = 0; b < ofFigure.Count; b++)
                {
                    if (a == b) continue;
                    var (alternative, _, value) = ofFigure[a];
                    var (comparedTo, _, other) = ofFigure[b];
                    if (!value.HasValue || !other.HasValue) continue;

                    var dimsValues = new string?[dims.Count];
                    dimsValues[iAlternative] = alternative;
                    dimsValues[iKeyFigure] = figure.Key;
                    dimsValues[iComparedTo] = comparedTo;
                    var vals = new decimal?[measures.Count];
                    vals[iDifference] = value.Value - other.Value;
                    vals[iPercent] = other.Value == 0m ? null : (value.Value - other.Value) / Math.Abs(other.Value) * 100m;
                    facts.Add(new Fact { Dims = dimsValues, Vals = vals });
                }
        }

        return new SourceData(dims, measures, facts);
    }
}
