using LcCalculation;
using LcModel;

namespace AlvaNor.Tests.LcCalculation;

public class MaintenancePlanTests
{
    [Fact]
    public void A_maintenance_plan_replaces_the_rows_maintenance_with_price_per_m2_times_area_each_year()
    {
        var project = TestProjects.Project(("A", 1000m));
        var prerequisites = project.AddChild(new LcMaintenancePrerequisites { Name = "maintenanceprerequisites" });
        var office = prerequisites.AddChild(new LcNode { Name = "Kontor" });
        foreach (var price in new[] { 10m, 20m, 30m }) office.AddChild(new LcNode { Name = "p" + price, Unitprice = price });
        var version = project.Versions.Children.OfType<LcVersion>().Single();
        version.MaintenanceCalculationType = "Kontor";

        TestProjects.Calculate(project);

        // No questions answered: the centre price, 20 kr/m² × 100 m², every year 1..10.
        decimal annuityFactor = Enumerable.Range(1, 10).Sum(y => (decimal)Math.Pow(1.05, -y));
        Assert.Equal(2000m / 1.05m, version.PlanMaintenanceLine[1], 2);
        Assert.Equal(0m, version.PlanMaintenanceLine[11]);
        Assert.Equal(-2000m * annuityFactor, version.Results.PostingsLcc!.Maintain, 2);
    }

    [Theory]
    [InlineData(-2.0, 10.0)]   // clamped at the low price
    [InlineData(-0.8, 15.0)]   // half way from low to centre (score / 2 = -0.4)
    [InlineData(0.0, 20.0)]
    [InlineData(0.8, 25.0)]
    [InlineData(2.0, 30.0)]    // clamped at the high price
    public void The_price_per_m2_runs_from_low_over_centre_to_high_with_the_score(double score, double expected)
    {
        Assert.Equal(expected, MaintenancePlanCalculator.PricePerM2(10, 20, 30, score), 6);
    }
}
