/*
 * Computes per-leaf cost, residual and emission lines from a prepared snapshot. LccCalculator
 * sends every leaf through LeafCalculator.Calculate, in parallel only when the concurrency setting
 * allows it and there are more than 32 leaves, and otherwise in a plain loop. LeafCalculator
 * chooses a formula by leaf kind and writes escalated amounts into year-indexed arrays obtained
 * through LeafResult.Line. CalcResiduals adds a straight-line depreciated residual for acquire and
 * restore leaves.
 */
using LcModel;

namespace LcCalculation;

public static class LccCalculator
{
    public static LeafResult[] Calculate(LeafSnapshotBuilder.Snapshot snapshot, ICalcConcurrency concurrency)
    {
        var results = new LeafResult[snapshot.Leaves.Count];

        if (concurrency.AllowParallel && snapshot.Leaves.Count > 32)
        {
            System.Threading.Tasks.Parallel.For(0, snapshot.Leaves.Count, i =>
            {
                // Each iteration writes only its own slot, so no locking is needed and results
                // keep the order of snapshot.Leaves.
                results[i] = LeafCalculator.Calculate(snapshot.Leaves[i]);
            });
        }
        else
        {
            for (var i = 0; i < snapshot.Leaves.Count; i++)
                results[i] = LeafCalculator.Calculate(snapshot.Leaves[i]);
        }

        return results;
    }
}

public static class LeafCalculator
{
    public static LeafResult Calculate(LeafInput leaf)
    {
        // Ordinal keys mean cost type names must match exactly, including case.
        var result = new LeafResult(leaf.NodeId,
            new Dictionary<string, decimal[]>(StringComparer.Ordinal));

        // Excluded leaves come back with no lines at all, not even the residual line.
        if (leaf.Excluded)
            return result;

        // Always create the residual line, except for module nodes.
        if (leaf.Kind != LeafKind.Module)
            result.Line("residual", leaf.EndYear);

        var escalate = leaf.EscalateDiscountFactors;

        if (escalate is null)
        {
            // Without factors no costs are computed, but the residual line is kept.
            return result;
        }

        var endyear = leaf.EndYear;

        // Always create the cost type line so that it exists in the node
        // and gets its Values replaced by LeafResultApplier.
        if (leaf.Kind != LeafKind.Module)
            result.Line(leaf.CostTypeName, endyear);

        switch (leaf.Kind)
        {
            case LeafKind.Acquire:
                // A start after the end year skips both the cost and the residual.
                if (leaf.Start <= endyear)
                {
                    result.Line(leaf.CostTypeName, endyear)[leaf.Start] =
                        escalate[leaf.Start] * leaf.AcquisitionCost;
                    CalcResiduals(leaf.Start, leaf.ResidualEndYear, leaf.Lifetime, leaf.AcquisitionCost,
                        result.Line("residual", endyear), escalate);
                }
                break;

            case LeafKind.Restore:
                result.Line(leaf.CostTypeName, endyear);
                if (leaf.HasImpact && leaf.EventYears.Length > 0)
                {
                    var costarr = result.Line(leaf.CostTypeName, endyear);
                    var residual = result.Line("residual", endyear);
                    foreach (var year in leaf.EventYears)
                    {
                        costarr[year] = escalate[year] * leaf.Cost;
                        // Restore residuals depreciate AcquisitionCost rather than Cost, up to
                        // endyear. Each later event year writes its residual over the same years,
                        // from that event year onward.
                        CalcResiduals(year, endyear, leaf.Lifetime, leaf.AcquisitionCost, residual, escalate);
                    }
                }
                break;

            case LeafKind.Maintain:
            {
                var costarr = result.Line(leaf.CostTypeName, endyear);
                foreach (var year in leaf.EventYears)
                    costarr[year] = escalate[year] * leaf.Cost;
                break;
            }

            // Writes every year from Start through endyear inclusive, so a Start past endyear
            // writes nothing.
            case LeafKind.Cleaning or LeafKind.Supply or LeafKind.Manage or LeafKind.Income:
            {
                var costarr = result.Line(leaf.CostTypeName, endyear);
                for (var year = leaf.Start; year <= endyear; year++)
                    costarr[year] = escalate[year] * leaf.Cost;
                break;
            }

            case LeafKind.NonrecurringCost or LeafKind.NonRecurringIncome:
                if (leaf.Start <= endyear)
                    result.Line(leaf.CostTypeName, endyear)[leaf.Start] =
                        escalate[leaf.Start] * leaf.AcquisitionCost;
                break;

            case LeafKind.EndOfLife:
                result.Line(leaf.CostTypeName, endyear)[endyear] = escalate[endyear] * leaf.Cost;
                break;

            case LeafKind.Module:
                // Module leaves skip the residual and cost type lines above, so without both
                // arrays they return no lines.
                if (leaf.EmissionFactors is not null && leaf.Shadowprices is not null)
                {
                    var gwpLine = result.Line(leaf.GwpLineName, endyear);
                    var costLine = result.Line(leaf.CostTypeName, endyear);
                    const decimal gwpToTon = 0.001m;

                    if (leaf.PerYear)
                    {
                        for (var year = leaf.Start; year <= endyear; year++)
                        {
                            gwpLine[year] = leaf.EmissionFactors[year] * leaf.GwpTotal;
                            // For example, gwpLine 2000, escalation 1 and shadow price 50 give
                            // 2000 × 1 × 50 × 0.001 = 100.
                            costLine[year] = gwpLine[year] * escalate[year] * leaf.Shadowprices[year] * gwpToTon;
                        }
                    }
                    else
                    {
                        foreach (var year in leaf.EventYears)
                        {
                            gwpLine[year] = leaf.EmissionFactors[year] * leaf.GwpTotal;
                            costLine[year] = gwpLine[year] * escalate[year] * leaf.Shadowprices[year] * gwpToTon;
                        }
                    }
                }
                break;

            case LeafKind.Inert:
                // Inert nodes return empty arrays.
                break;
        }

        return result;
    }

    /// <summary>
    /// Calculates residual values.
    /// </summary>
    private static void CalcResiduals(
        int startyear, int endyear, int? lifetime,
        decimal cost, decimal[] residualLine, decimal[] escalateDiscountFactors)
    {
        // A zero lifetime returns before the division below, so no residual is written.
        if (lifetime == 0)
            return;

        // A null lifetime gives zero depreciation, so the full escalated cost is kept for every
        // year through endyear.
        var depreciation = lifetime.HasValue ? cost / lifetime.Value : 0m;
        // Example: cost 1000 and lifetime 4 from year 10 give 1000, 750, 500 and 250, each times
        // that year's factor, in years 10 to 13. From year 14 the cost is 0, so those years keep
        // whatever value they already hold.
        for (var i = startyear; i <= endyear; i++)
        {
            if (cost > 0m)
                residualLine[i] = cost * escalateDiscountFactors[i];
            cost -= depreciation;
        }
    }
}
