using LcCalculation;
using LcModel;

namespace AlvaNor.Tests.LcCalculation;

/// <summary>
/// Small projects built from test data: one development set (discount rate 5 %, no price development),
/// one impact scenario with a flat emission factor, a "codes" system, and alternatives of one group and one
/// row each: an acquisition with a maintenance every 5 years, a (later) restore, and a B6 module.
/// </summary>
internal static class TestProjects
{
    public const int End = 10;
    public const decimal DiscountPercent = 5m;

    public static LcProject Project(params (string Name, decimal Price)[] alternatives)
    {
        var project = new LcProject { Name = "test" };
        project.SuspendCalculation();
        var systems = (LcSystems)project.AddChild(new LcSystems { Name = "systems" });
        var codes = (LcSystem)systems.AddChild(new LcSystem { Name = "codes" });
        codes.AddChild(new LcNode { Name = "21", Code = "21", Label = "Ydervægge" });

        var sets = project.AddChild(new LcDevelopmentSets { Name = "developmentsets" });
        var set = sets.AddChild(new LcDevelopmentSet { Name = "std", Label = "Standard" });
        Development(set, RateSet.DiscountName, DiscountPercent);
        Development(set, RateSet.InflationName, 0m);

        var impacts = project.AddChild(new LcImpactScenarios { Name = "impactscenarios" });
        var factorset = impacts.AddChild(new LcFactorSet { Name = "base" });
        factorset.AddChild(new LcFactors { Name = "flat" });

        var versions = project.AddChild(new LcVersions { Name = "versions" });
        foreach (var (name, price) in alternatives)
        {
            var version = (LcVersion)versions.AddChild(Version(name, price));
            version.Criteria.AddChild(new LcCriterion { Name = "Komfort", Amount = 2m, Value = 1m });
        }
        project.ResumeCalculation(false);
        return project;
    }

    private static void Development(LcNode set, string name, decimal percent)
    {
        var development = set.AddChild(new LcDevelopment { Name = name, Label = name });
        development.AddChild(new LcRate { Year = 1, Value = percent });
    }

    /// <summary>An alternative with one row: acquisition 1 × <paramref name="price"/>, lifetime 20, maintenance 100 every
    /// 5 years, and a B6 module of 2 × 50 kg CO₂e a year; the row is tagged SfB (21) and one criterion is scored.</summary>
    public static LcVersion Version(string name, decimal price)
    {
        var version = new LcVersion
        {
            Name = name, Label = name, End = End, Start = 0, GrossFloorArea = 100m,
            DevelopmentSet = "std", Indexdevelopment = RateSet.InflationName,
            ImpactScenario = "base", ImpactDevelopment = "flat",
        };
        var group = version.AddChild(new LcGroup { Name = "Klimaskærm", Label = "Klimaskærm" });
        var row = group.AddChild(new LcRow { Name = "Vinduer", Label = "Vinduer", Code = "21", Type = "acquiremaintainrestore" });
        var acquire = row.AddChild(new LcAcquire { Name = "Acquire", Amount = 1m, Unitprice = price, Lifetime = 20 });
        acquire.AddChild(new LcMaintain { Name = "Maintain", MaintenanceInterval = 5, OccurrenceCost = 100m });
        acquire.AddChild(new LcRestore { Name = "Restore" });
        acquire.AddChild(new LcModule { Name = "B6", Code = "B6", Units = "peryear", Amount = 2m, GWP = 50m });
        var attributes = row.AddChild(new LcAttributes { Name = "attributes" });
        attributes.AddChild(new LcFacet { Name = "SfB", Code = "(21)" });
        attributes.AddChild(new LcFacet { Name = "Forvaltningsklassifikation", Code = "FK-7" });
        return version;
    }

    /// <summary>The calculation as the program drives it (LcServices' LcCalulationService.Calculate).</summary>
    public static void Calculate(LcProject project, ICalcConcurrency? concurrency = null)
    {
        foreach (LcFactorSet set in project.ImpactScenarios.Children) set.SomethingChanged();
        RateBook book = RateBook.FromProject(project);
        LeafSnapshotBuilder.Snapshot snapshot = LeafSnapshotBuilder.Build(project, book);
        LeafResult[] results = LccCalculator.Calculate(snapshot, concurrency ?? new SequentialCalcConcurrency());
        LeafResultApplier.Apply(snapshot, results);
        foreach (var v in project.Versions.Children.OfType<LcVersion>()) v.PlanMaintenanceLine = null;
        LeafResultApplier.ApplyPlanMaintenance(snapshot, snapshot.PlanInputs.Select(MaintenancePlanCalculator.YearlyLine).ToArray());
        project.Versions.CalculateThenSum();
    }
}
