namespace LcCalculation;

/// <summary>
/// The freestanding-maintenance formula, isolated from node/property plumbing
/// so the CPU reference path and a future GPU upload share one implementation.
/// </summary>
public static class MaintenancePlanCalculator
{
    /// <summary>
    /// Piecewise-linear price curve through (-0.8, low), (0, center),
    /// (+0.8, high) over half the overall score, clamped beyond ±0.8.
    /// </summary>
    public static double PricePerM2(double low, double center, double high, double overallScore)
    {
        // Halving means the ±0.8 clamp is reached at an overall score of ±1.6. For example,
        // overallScore 0.8 gives score 0.4, which lands halfway from center to high.
        double score = overallScore / 2.0;
        if (score <= -0.8) return low;
        if (score >= 0.8) return high;
        if (score < 0) return low + ((center - low) * ((score + 0.8) / 0.8));
        return center + ((high - center) * (score / 0.8));
    }

    /// <summary>
    /// Per-year cost line: <c>line[year] = discountFactor[year] * (price *
    /// GrossFloorArea)</c>, indexed 1..min(end, 120). Null when the discount
    /// factors are null.
    /// </summary>
    public static decimal[] YearlyLine(MaintenancePlanInput input)
    {
        if (input.EscalateDiscountFactors is null) return null;

        decimal costPerM2 = (decimal)PricePerM2(
            input.PriceLow, input.PriceCenter, input.PriceHigh, input.OverallScore);
        decimal overall = costPerM2 * input.GrossFloorArea;

        var line = new decimal[121];                     // index 0 unused — years are 1-based
        if (overall == 0M) return line;                  // zero cost -> all-zero line

        // Years after EndYear, or past 120, stay zero. The factor array needs at least endNode + 1
        // entries.
        int endNode = Math.Min(input.EndYear, 120);

        for (int y = 1; y <= endNode; y++)
            line[y] = input.EscalateDiscountFactors[y] * overall;

        return line;
    }
}
