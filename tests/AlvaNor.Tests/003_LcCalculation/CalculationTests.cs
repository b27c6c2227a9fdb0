using LcCalculation;
using LcModel;

namespace AlvaNor.Tests.LcCalculation;

public class CalculationTests
{
    private static decimal D(int year) => (decimal)Math.Pow(1.05, -year);

    [Fact]
    public void Calculating_a_project_gives_net_present_value_annuity_yearly_lines_and_gwp_by_module()
    {
        var project = TestProjects.Project(("A", 1000m));
        TestProjects.Calculate(project);
        var version = project.Versions.Children.OfType<LcVersion>().Single();
        var lcc = version.Results.PostingsLcc!;

        // By hand: acquisition 1000 in year 0, maintenance 100 in years 5 and 10, residual at year 10
        // of half the acquisition (lifetime 20), all discounted at 5 %.
        decimal maintain = 100m * D(5) + 100m * D(10);
        decimal residual = 500m * D(10);
        decimal npv = -1000m - maintain + residual;
        decimal annuityFactor = Enumerable.Range(1, 10).Sum(D);
        Assert.Equal(-1000m, lcc.Acquire, 2);
        Assert.Equal(-maintain, lcc.Maintain, 2);
        Assert.Equal(residual, lcc.Residual, 2);
        Assert.Equal(npv, lcc.NetPresentValue, 2);
        Assert.Equal(npv / annuityFactor, lcc.AnnuityValue, 2);

        // Yearly lines: the maintenance costs stand in years 5 and 10.
        var maintainLine = version.Totals.MainTotals.Costs.First(c => c.CostType == "maintain").UnsummedValues;
        Assert.Equal(-100m * D(5), maintainLine[5], 2);
        Assert.Equal(0m, maintainLine[6], 2);

        // GWP by module: B6 runs every year 0..10, 2 × 50 kg a year.
        Assert.Equal(11 * 100m, version.Results.PostingsLca!.B6, 2);
        Assert.Equal(0m, version.Results.PostingsLca.A1_3);
    }

    [Fact]
    public void A_construction_module_counts_once_in_the_acquisition_year()
    {
        var project = TestProjects.Project(("A", 1000m));
        var version = project.Versions.Children.OfType<LcVersion>().Single();
        version.Flats.OfType<LcAcquire>().Single().AddChild(new LcModule { Name = "A1_3", Code = "A1_3", Amount = 2m, GWP = 50m });
        TestProjects.Calculate(project);

        Assert.Equal(100m, version.Results.PostingsLca!.A1_3, 2);
    }

    [Fact]
    public void A_typed_acquisition_cost_counts_in_the_net_present_value_and_clearing_it_falls_back_to_amount_times_unitprice()
    {
        var project = TestProjects.Project(("A", 1000m));
        var version = project.Versions.Children.OfType<LcVersion>().Single();
        var acquire = version.Flats.OfType<LcAcquire>().Single();

        acquire.OccurrenceCost = 2000m;
        TestProjects.Calculate(project);
        Assert.Equal(-2000m, version.Results.PostingsLcc!.Acquire, 2);
        Assert.Equal(1000m * D(10), version.Results.PostingsLcc.Residual, 2);

        acquire.OccurrenceCost = null;
        TestProjects.Calculate(project);
        Assert.Equal(-1000m, version.Results.PostingsLcc!.Acquire, 2);
    }
}
