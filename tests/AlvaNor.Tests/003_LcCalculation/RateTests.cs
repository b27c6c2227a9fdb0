using LcCalculation;

namespace AlvaNor.Tests.LcCalculation;

public class RateTests
{
    [Fact]
    public void A_rate_holds_until_the_next_point_and_each_span_compounds_from_where_it_starts()
    {
        var curve = new RateCurve([new RatePoint(1, 5m), new RatePoint(3, 3m)]);

        Assert.Equal(1m, curve.InvertedFactor(0));
        Assert.Equal((decimal)Math.Pow(1.05, -2), curve.InvertedFactor(2), 10);
        Assert.Equal((decimal)(Math.Pow(1.05, -2) * Math.Pow(1.03, -2)), curve.InvertedFactor(4), 10);
    }

    [Fact]
    public void A_raw_percent_curve_gives_the_percentages_as_fractions()
    {
        var curve = new RateCurve([new RatePoint(1, 2.5m), new RatePoint(10, 4m)], RateCurveKind.RawPercent);

        Assert.Equal(0.025m, curve.InvertedFactor(9));
        Assert.Equal(0.04m, curve.InvertedFactor(10));
    }

    [Fact]
    public void Costs_escalate_with_their_development_and_are_discounted_with_the_discount_rate()
    {
        var set = new RateSet("std", new Dictionary<string, (IEnumerable<RatePoint>, RateCurveKind)>
        {
            [RateSet.DiscountName] = ([new RatePoint(1, 5m)], RateCurveKind.Standard),
            ["energy"] = ([new RatePoint(1, 2m)], RateCurveKind.Standard),
        });

        var factors = new RateBook([set]).EscalateDiscountFactors("std", "energy")!;

        Assert.Equal((decimal)(Math.Pow(1.02, 7) / Math.Pow(1.05, 7)), factors[7], 8);
        Assert.Null(new RateBook([set]).EscalateDiscountFactors("std", "unknown"));
    }
}
