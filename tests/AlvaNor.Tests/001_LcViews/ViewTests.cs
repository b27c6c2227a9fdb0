using AlvaNor.Tests.LcCalculation;
using System.Text.Json.Nodes;
using LcViews;

namespace AlvaNor.Tests.LcViews;

public class ViewTests
{
    public static TheoryData<string> PresetIds()
    {
        var ids = new TheoryData<string>();
        foreach (var view in Presets.All) ids.Add(view.Id);
        return ids;
    }

    // B's acquisition costs 500 more, less the half of it left as residual value at year 10.
    private static readonly decimal BMinusA = 500m - 250m * (decimal)Math.Pow(1.05, -10);

    private static LcModel.LcProject Calculated()
    {
        var project = TestProjects.Project(("A", 1000m), ("B", 1500m));
        TestProjects.Calculate(project);
        return project;
    }

    [Theory]
    [MemberData(nameof(PresetIds))]
    public void Every_preset_view_gives_a_table_with_the_columns_its_spec_names(string id)
    {
        var view = Presets.ById(id)!;
        var result = ViewEngine.Default().Run(Calculated(), view.Spec);

        Assert.True(result.Ok, result.Rejection);
        Assert.True(result.RowCount > 0);
        foreach (var panel in result.Panels)
        {
            var names = panel.Table.Columns.Select(c => c.Name).ToList();
            Assert.Equal(view.Spec.GroupBy, names.Take(view.Spec.GroupBy.Count));
            if (view.Spec.Pivot == null)
                Assert.Equal(view.Spec.Measures, names.Skip(view.Spec.GroupBy.Count));
            // A chart takes its category axis from one of the table's columns.
            if (view.HasChart)
                Assert.Contains(JsonNode.Parse(view.Option!)!["lcc"]!["category"]!.GetValue<string>(), names);
        }
    }

    [Theory]
    [InlineData("""{"source":"nosuch","measures":["value"]}""", "Kilden 'nosuch' findes ikke")]
    [InlineData("""{"source":"yearly","measures":["npv"]}""", "Measuren 'npv' findes ikke i kilden 'yearly'. Mulige: value, summedValue.")]
    [InlineData("""{"source":"yearly","measures":["value"],"groupBy":["year"],"pivot":"year"}""", "'year' kan ikke både være pivot og stå i groupBy")]
    [InlineData("""{"source":"yearly","measures":["value"],"unit":"dkk"}""", "Enheden 'dkk' kendes ikke")]
    public void A_spec_the_engine_cannot_build_is_rejected_with_the_reason(string json, string reason)
    {
        var result = ViewEngine.Default().Run(Calculated(), ViewSpec.FromJson(json)!);

        Assert.False(result.Ok);
        Assert.StartsWith(reason, result.Rejection);
    }

    [Fact]
    public void A_chart_with_too_many_rows_opens_as_a_table()
    {
        var view = Presets.ById("gwpsummed")!;

        Assert.Equal(ViewMode.Chart, ViewModes.Opening(view, ViewModes.MaxChartRows));
        Assert.Equal(ViewMode.Table, ViewModes.Opening(view, ViewModes.MaxChartRows + 1));
        Assert.NotNull(ViewModes.Rejection(Presets.ById("keyfigures")!, ViewMode.Chart, 3));   // no chart set up
    }

    [Fact]
    public void Key_figures_pivoted_on_the_alternatives_give_the_distance_to_the_best()
    {
        var result = ViewEngine.Default().Run(Calculated(), Presets.ById("keyfigures")!.Spec);

        var npv = result.Table.Rows.Single(r => (string?)r[0] == "NetPresentValue");
        var columns = result.Table.Columns.Select(c => c.Name).ToList();
        decimal a = (decimal)npv[columns.IndexOf("A__value")]!, b = (decimal)npv[columns.IndexOf("B__value")]!;
        Assert.Equal(BMinusA, a - b, 2);
        Assert.Equal(0m, (decimal)npv[columns.IndexOf("A__differenceFromBest")]!);
        Assert.Equal(BMinusA, (decimal)npv[columns.IndexOf("B__differenceFromBest")]!, 2);
    }

    [Fact]
    public void The_comparison_has_a_cell_per_pair_of_alternatives()
    {
        var result = ViewEngine.Default().Run(Calculated(), Presets.ById("versionscompare")!.Spec);

        var npv = result.Panels.Single(p => p.Title == "NetPresentValue").Table;
        var columns = npv.Columns.Select(c => c.Name).ToList();
        var rowA = npv.Rows.Single(r => (string?)r[0] == "A");
        Assert.Equal(BMinusA, (decimal)rowA[columns.IndexOf("B__difference")]!, 2);
        Assert.Null(rowA[columns.IndexOf("A__difference")]);
    }

    [Fact]
    public void The_probe_tells_which_views_have_data()
    {
        var single = TestProjects.Project(("A", 1000m));
        TestProjects.Calculate(single);
        var probe = ViewEngine.Default().Probe(single);

        Assert.True(probe.HasData(Presets.ById("keyfigures")!.Spec));
        Assert.False(probe.HasData(Presets.ById("versionscompare")!.Spec));   // nothing to compare with
        Assert.False(ViewEngine.Default().Probe(null).HasData(Presets.ById("gwp")!.Spec));
    }

    [Fact]
    public void A_descending_sort_puts_empty_cells_last()
    {
        var spec = Presets.ById("versionscompare")!.Spec with { Sort = [new SortKey("A__difference", Desc: true)] };

        var result = ViewEngine.Default().Run(Calculated(), spec);

        var npv = result.Panels.Single(p => p.Title == "NetPresentValue").Table;
        Assert.Equal(new string?[] { "B", "A" }, npv.Rows.Select(r => (string?)r[0]));
    }
}
