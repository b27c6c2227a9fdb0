namespace LcCalculation;

/// <summary>One escalation and discount rate at a year (1-120).</summary>
public readonly record struct RatePoint(int? Year, decimal ValuePercent);

/// <summary><see cref="RateCurveKind.Standard"/> compounds <see cref="RatePoint"/> percentages with held values; <see cref="RateCurveKind.RawPercent"/> returns each <see cref="RatePoint"/> percentage as a fraction without compounding.</summary>
public enum RateCurveKind
{
    Standard,
    RawPercent,
}

/// <summary>Rate curves stored as <see cref="RateCurveKind.Standard"/>, or the host's <see cref="RateCurveKind.RawPercent"/> sentinel.</summary>
public sealed class RateCurve
{
    private readonly decimal[] _factors;

    /// <summary><see cref="RateCurveKind.Standard"/>: each year discounts the factor
    /// at the start of the current rate's span by (1 + rate%)^-(years since that start);
    /// a rate holds until the next point. Index 0 is 1.</summary>
    public RateCurve(IEnumerable<RatePoint> points, RateCurveKind kind = RateCurveKind.Standard)
    {
        Kind = kind;
        var rows = points.ToArray();
        _factors = new decimal[121];
        // Until the first point, the rate is 0, so Standard factors stay 1.
        decimal r = 0.0M;
        decimal prior = 1.0M;
        int priorYear = 0;
        for (int year = 1; year <= 120; year++)
        {
            bool responded = false;
            foreach (var row in rows)
                if (row.Year == year) { r = row.ValuePercent; responded = true; }
            if (kind == RateCurveKind.RawPercent)
            {
                _factors[year] = r * 0.01M;
                continue;
            }
            if (responded)
            {
                // A new rate continues from last year's factor, so discounting from earlier spans
                // carries forward.
                prior = year == 1 ? 1.0M : _factors[year - 1];
                priorYear = year - 1;
            }

            // A 5% rate first set in year 1 gives year 1 = 1.05^-1 ≈ 0.952 and year 3 = 1.05^-3 ≈
            // 0.864.
            _factors[year] = prior * (decimal)Math.Pow(1.0 + (double)r * 0.01, -(double)(year - priorYear));
        }
        _factors[0] = 1.0M;
    }

    /// <summary>How this curve's values are stored.</summary>
    public RateCurveKind Kind { get; }

    /// <summary><c>Factors[year]</c> for an already-normalized 1..120 year.</summary>
    public decimal InvertedFactor(int year) => _factors[year];
}
