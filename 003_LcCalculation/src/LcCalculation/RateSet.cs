using System.Runtime.CompilerServices;

namespace LcCalculation;

/// <summary>
/// One named rate set (<c>LcRateSet</c>): a keyed-series rate interpolant per calculation
/// development, e.g. <c>discountrate</c> and <c>inflationgeneral</c>.
/// </summary>
public sealed class RateSet
{
    public const string DiscountName = "discountrate";
    public const string InflationName = "inflationgeneral";

    private readonly Dictionary<string, RateCurve> _curves;
    // Per-set escalation-factor cache: the deflation escalateDF for a development under
    // THIS set, keyed by development name.
    private readonly Dictionary<string, decimal[]> _escalateDiscountFactors = new(StringComparer.Ordinal);

    public RateSet(string name, IReadOnlyDictionary<string, (IEnumerable<RatePoint> Points, RateCurveKind Kind)> developments)
    {
        Name = name;
        _curves = developments.ToDictionary(kv => kv.Key, kv => new RateCurve(kv.Value.Points, kv.Value.Kind), StringComparer.Ordinal);
    }

    /// <summary>The <c>LcRateSet</c> name.</summary>
    public string Name { get; }

    /// <summary>The interpolant for a development, or <c>null</c> when the set doesn't define it.</summary>
    public RateCurve? Curve(string development) => _curves.TryGetValue(development, out var curve) ? curve : null;

    /// <summary>
    /// The deflation factor for a development under THIS set, per whole year:
    /// <c>combined[y] = disc_y / inf_y</c>, with the set's own inflation curve. A
    /// <see cref="RateCurveKind.RawPercent"/> curve yields its own inverted factors.
    /// </summary>
    public decimal[]? EscalateDiscountFactors(string development)
    {
        // The cached array itself is returned, so a caller writing into it changes the result of
        // every later call for that development.
        if (_escalateDiscountFactors.TryGetValue(development, out var cached)) return cached;
        var inflation = Curve(development);
        // The discount curve is looked up as a development of this same set; if either curve is
        // missing, null is returned and nothing is cached.
        var discount = Curve(DiscountName);
        if (inflation is null || discount is null) return null;

        // Covers years 0 through 120 inclusive (121 entries); indexing past 120 throws.
        const int years = 120;
        var factors = new decimal[years + 1];
        // A RawPercent curve is not divided by the discount curve.
        if (inflation.Kind == RateCurveKind.RawPercent)
        {
            for (var y = 0; y <= years; y++)
                factors[y] = inflation.InvertedFactor(y);
            _escalateDiscountFactors[development] = factors;
            return factors;
        }
        for (var y = 0; y <= years; y++)
        {
            var inf = inflation.InvertedFactor(y);
            // A zero inflation factor yields 0 instead of a decimal DivideByZeroException.
            factors[y] = inf != 0m ? discount.InvertedFactor(y) / inf : 0m;
        }
        _escalateDiscountFactors[development] = factors;
        return factors;
    }

    /// <summary>
    /// The annuity factors <c>∑ₘ₌₁..y disc(m)/inf(m)</c> for years 0..<paramref name="endyear"/>
    /// under this set.
    /// </summary>
    public decimal[]? AnnuityFactors(int endyear)
    {
        var discount = Curve(DiscountName);
        var inflation = Curve(InflationName);
        if (discount is null || inflation is null) return null;
        // f[0] stays 0 because the sum starts at year 1; endyear 2 gives [0, d1/i1, d1/i1 +
        // d2/i2].
        var f = new decimal[endyear + 1];
        decimal running = 0m;
        for (var y = 1; y <= endyear; y++)
        {
            // Uses the set's inflationgeneral curve, not a per-development one, and is recomputed
            // on every call; a zero inflation factor throws here.
            running += discount.InvertedFactor(y) / inflation.InvertedFactor(y);
            f[y] = running;
        }
        return f;
    }
}

/// <summary>The rate-set book of a project.</summary>
public sealed class RateBook
{
    private readonly Dictionary<string, RateSet> _sets;

    /// <summary>
    /// Duplicate set names make ToDictionary throw.
    /// </summary>
    public RateBook(IEnumerable<RateSet> sets)
        => _sets = sets.ToDictionary(s => s.Name, StringComparer.Ordinal);

    /// <summary>The named rate set, or <c>null</c>.</summary>
    public RateSet? Set(string name) => name is null || !_sets.TryGetValue(name, out var set) ? null : set;

    /// <summary>Set-aware escalation factors — see <see cref="RateSet.EscalateDiscountFactors"/>.</summary>
    public decimal[]? EscalateDiscountFactors(string setName, string development)
        => Set(setName)?.EscalateDiscountFactors(development);

    /// <summary>
    /// The rate book of a project: one <see cref="RateSet"/> per development set, one
    /// <see cref="RateCurve"/> per development. An <c>LcaDevelopment</c> source gets
    /// <see cref="RateCurveKind.RawPercent"/>; any other gets <see cref="RateCurveKind.Standard"/>.
    /// </summary>
    public static RateBook FromProject(LcModel.LcProject project)
    {
        var sets = new List<RateSet>();
        foreach (var set in project.DevelopmentSets.Children.OfType<LcModel.LcDevelopmentSet>())
        {
            var developments = new Dictionary<string, (IEnumerable<RatePoint> Points, RateCurveKind Kind)>(StringComparer.Ordinal);
            foreach (var development in set.Children.OfType<LcModel.LcDevelopment>())
            {
                var kind = development is LcModel.LcaDevelopment ? RateCurveKind.RawPercent : RateCurveKind.Standard;
                // A later development with the same name replaces an earlier one in this set.
                developments[development.Name] = (
                    development.Children.OfType<LcModel.LcRate>()
                        .Select(r => new RatePoint(r.Year, r.Value)).ToArray(),
                    kind);
            }
            sets.Add(new RateSet(set.Name, developments));
        }
        return new RateBook(sets);
    }
}
