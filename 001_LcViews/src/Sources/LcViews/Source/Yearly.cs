/*
 * YearlySource emits one fact per version, cost type and year. The Value measure is taken from a
 * line's UnsummedValues and SummedValue from its Values. Pure cost lines come from the main totals
 * and LCA lines from the GWP totals. The net present value line is replaced by series rebuilt from
 * the main cost lines, and the residual line keeps its value only in the last emitted year.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace LcViews;

public sealed class YearlySource : IViewSource
{
    public SourceDef Definition => Catalog.Yearly;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        int iAlternative = PostingsSource.IndexOf(dims, Catalog.Alternative);
        int iCostType = PostingsSource.IndexOf(dims, Catalog.CostType);
        int iYear = PostingsSource.IndexOf(dims, Catalog.Year);
        int mValue = MeasureIndex(measures, Catalog.Value);
        int mSummed = MeasureIndex(measures, Catalog.SummedValue);

        foreach (LcVersion version in versions)
        {
            LcNewTotals? totals = version.Totals;
            if (totals == null) continue;

            string alternative = version.Label ?? version.Name ?? string.Empty;
            // A missing End gives 0, so at most year 0 is emitted.
            int endYear = version.End ?? 0;
            LcResultValues? main = totals.GetByType(LcNewTotals.TotalsType.Maintotals);

            void Emit(LcValuesLine line, bool isResidual)
            {
                string? costType = line.CostType;
                if (costType == null) return;

                // The cost type must match in lowercase exactly to trigger the rebuilt series.
                bool isNetPresentValue = costType == "netpresentvalue";

                // The net present value line is rebuilt from the cost lines:
                // its per-year value from their cumulative series, its summed
                // value with the residual moved onto the last year.
                decimal[]? cumulativeValues = isNetPresentValue
                    ? NetPresentValuePerYear(main, endYear)
                    : line.UnsummedValues;
                decimal[]? summedValues = isNetPresentValue
                    ? NetPresentValueSeries(main, line, endYear)
                    : line.Values;

                // Years are clamped to the shortest available series. For example, End 30 with a
                // Values array of length 26 emits years 0 to 25, which makes 25 the residual's
                // last year.
                int maxYear = endYear;
                if (summedValues != null) maxYear = System.Math.Min(maxYear, summedValues.Length - 1);
                if (cumulativeValues != null) maxYear = System.Math.Min(maxYear, cumulativeValues.Length - 1);
                for (int year = 0; year <= maxYear; year++)
                {
                    var dimsValues = new string?[dims.Count];
                    dimsValues[iAlternative] = alternative;
                    dimsValues[iCostType] = costType;
                    dimsValues[iYear] = year.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    var vals = new decimal?[measures.Count];

                    // The residual only carries its value in the last year;
                    // every other year is zero for both measures.
                    bool zeroedResidual = isResidual && year != maxYear;
                    // A null series leaves the measure null for every year.
                    vals[mValue] = zeroedResidual ? decimal.Zero : cumulativeValues?[year];
                    vals[mSummed] = zeroedResidual ? decimal.Zero : summedValues?[year];

                    facts.Add(new Fact { Dims = dimsValues, Vals = vals });
                }
            }

            // Pure cost lines come from the main totals, LCA cost lines from
            // the yearly LCA totals.
            foreach (LcValuesLine c in main?.PureCosts ?? Enumerable.Empty<LcValuesLine>())
                Emit(c, isResidual: c.CostType == "residual");

            LcResultValues? byYearValues = totals.GetByType(LcNewTotals.TotalsType.GWPtotals);
            if (byYearValues != null)
                foreach (LcValuesLine impact in byYearValues.LCACosts ?? Enumerable.Empty<LcValuesLine>())
                    Emit(impact, isResidual: false);
        }

        return new SourceData(dims, measures, facts);
    }

    /// <summary>The cost types whose cumulative series are added up into the
    /// net present value per year; the residual counts in the last year only.</summary>
    private static readonly string[] NetPresentValueComponents =
    {
        "acquire", "nonrecurringcost", "maintain", "restore", "manage", "endoflife",
        "supply", "cleaning", "income", "nonrecurringincome", "gwpprice", "residual",
    };

    /// <summary>
    /// Starts from endYear + 1 zeros and adds each listed component's UnsummedValues year by year,
    /// with the residual counted only at endYear. Example with endYear 2: acquire [100,0,0],
    /// maintain [0,5,5] and residual [0,0,-20] give [100,5,-15]. Missing components are skipped,
    /// and a shorter series leaves later years untouched.
    /// </summary>
    private static decimal[]? NetPresentValuePerYear(LcResultValues main, int endYear)
    {
        var totals = new decimal[endYear + 1];
        for (int y = 0; y <= endYear; y++) totals[y] = decimal.Zero;

        foreach (string component in NetPresentValueComponents)
        {
            decimal[]? cumulative = main.Costs?.FirstOrDefault(c => c.CostType == component)?.UnsummedValues;
            if (cumulative == null) continue;

            bool isResidual = component == "residual";
            int yearCount = System.Math.Min(endYear + 1, cumulative.Length);

            for (int y = 0; y < yearCount; y++)
            {
                if (isResidual && y != endYear) continue;
                totals[y] += cumulative[y];
            }
        }
        return totals;
    }

    /// <summary>The net present value series with the residual's cumulative
    /// values taken out of every year and the last year's residual added back.
    /// </summary>
    private static decimal[]? NetPresentValueSeries(LcResultValues main, LcValuesLine npv, int endYear)
    {
        // Example with endYear 2: values [10,20,30] and residual [1,2,3] first become [9,18,27],
        // then the last year gets 3 back, giving [9,18,30]. Residual years beyond its length
        // subtract zero.
        decimal[]? values = npv.Values;
        if (values == null) return null;

        decimal[]? residual = main.Costs?.FirstOrDefault(c => c.CostType == "residual")?.UnsummedValues;
        if (residual == null) return values;

        var result = new decimal[values.Length];
        for (int y = 0; y < values.Length; y++)
        {
            decimal residualValue = y < residual.Length ? residual[y] : decimal.Zero;
            result[y] = values[y] - residualValue;
        }

        // The last year is clamped to the series length. The add-back is skipped when the residual
        // series does not reach that year.
        int lastYear = System.Math.Min(endYear, values.Length - 1);
        if (lastYear >= 0 && lastYear < residual.Length) result[lastYear] += residual[lastYear];
        return result;
    }

    /// <summary>
    /// Matches on exact, case-sensitive Name and returns -1 when the measure is absent.
    /// </summary>
    private static int MeasureIndex(IReadOnlyList<MeasureDef> measures, MeasureDef measure)
    {
        for (int i = 0; i < measures.Count; i++)
            if (measures[i].Name == measure.Name) return i;
        return -1;
    }
}
