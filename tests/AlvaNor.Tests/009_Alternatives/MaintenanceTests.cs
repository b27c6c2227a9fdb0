using Bunit;
using LcComponents;
using LcModel;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

public class MaintenanceTests
{
    [Fact]
    public async Task Answering_the_maintenance_questionnaire_moves_the_maintenance_plan()
    {
        await using var ctx = NewContext();
        var project = OpenExample(ctx);
        var version = Versions(project)[0];
        Projects(ctx).SetRouteSelection(version);
        var cut = RenderInShell(ctx, b => { b.OpenComponent<MaintenanceComponent>(0); b.CloseComponent(); });
        string PricePerM2() => cut.FindComponent<MaintenanceCostTicker>().FindAll("input").First().GetAttribute("value") ?? "";

        // The plan is switched on: the first shipped building type (office) and a copy of the master's questionnaire.
        await cut.InvokeAsync(() => cut.Find(".mud-switch input").Change(true));
        await cut.WaitForAssertionAsync(() => Assert.Equal("kontor", version.MaintenanceCalculationType));
        Assert.NotNull(version.Knowledge);
        // Nothing answered: the middle price of 75 / 125 / 200 kr/m².
        await cut.WaitForAssertionAsync(() => Assert.Equal("125", PricePerM2()));
        await cut.WaitForAssertionAsync(() => Assert.NotNull(version.PlanMaintenanceLine));
        var before = version.PlanMaintenanceLine[1];

        // The roof, reached through the building envelope's wedge of the rose, answered as in poor condition.
        await cut.InvokeAsync(() => cut.FindAll("path").First(p => p.TextContent.Contains("Klimaskærm")).Click());
        await cut.WaitForAssertionAsync(() => Assert.NotEmpty(cut.FindAll(".lcc-answer-card")));
        await cut.InvokeAsync(() => cut.FindAll(".lcc-answer-card").First(c => c.TextContent.Contains("Dårlig")).Click());
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Besvar").Click());

        // Score +1 counts half: 125 + (200 - 125) × 0.5 / 0.8 ≈ 172 kr/m², and the plan's yearly line follows.
        await cut.WaitForAssertionAsync(() => Assert.Equal("172", PricePerM2()));
        await cut.WaitForAssertionAsync(() => Assert.Equal(before * 171.875m / 125m, version.PlanMaintenanceLine[1], 6));
    }
}
