using System.Linq;
using LcModel;

namespace AlvaNor.Tests.LcModelTests;

/// <summary>The in-model summing: leaf result lines (written by the calculator) → row, group and version postings and totals.</summary>
[Collection("LcModel")]
public class CalculationTests
{
    private static LcProject CalculatedProject()
    {
        var project = TestProject.Load();
        project.Initialize();
        var acquire = TestProject.Row(project, "r1").FirstChild;
        var cleaning = TestProject.Row(project, "r2").FirstChild;

        // What the calculator leaves on the leaves: yearly present values per cost line.
        acquire.ResultValues.GetLine("acquire", 120).Values[0] = 1000m;
        acquire.ResultValues.GetLine("gwpimpactA1_3", 120).Values[0] = 50m;
        var clean = cleaning.ResultValues.GetLine("cleaning", 120).Values;
        for (int year = 1; year <= 50; year++) clean[year] = 10m;

        project.ResumeCalculation(false);                      // as the project service does after loading
        project.CalculateProject();
        return project;
    }

    [Fact]
    public void A_version_sums_its_rows_into_postings_and_totals()
    {
        var project = CalculatedProject();
        var version = TestProject.Version(project);

        Assert.Equal(-1000m, TestProject.Row(project, "r1").Results.PostingsLcc.Acquire);
        Assert.Equal(-500m, TestProject.Row(project, "r2").Results.PostingsLcc.Cleaning);

        var lcc = version.Results.PostingsLcc;
        Assert.Equal(-1000m, lcc.Acquire);
        Assert.Equal(-500m, lcc.Cleaning);
        Assert.Equal(-1500m, lcc.NetPresentValue);
        Assert.Equal(50m, version.Results.PostingsLca.A1_3);

        var npv = version.Totals.MainTotals.GetLineValues("netpresentvalue", 120);
        Assert.Equal(-1000m, npv[0]);
        Assert.Equal(-1500m, npv[50]);
        Assert.Equal(50m, version.Totals.GwpTotals.GetLineValues("gwpimpactA1_3", 120)[50]);
    }

    [Fact]
    public void DataSet_create_builds_the_named_chart_tables()
    {
        var project = CalculatedProject();

        var npvs = LcDataSet.Create(project, "netpresentvalues");
        var table = Assert.Single(npvs.Tables.Cast<System.Data.DataTable>());
        Assert.Equal("Test", table.ExtendedProperties["ChartType"]);
        var acquireRow = table.Rows.Cast<System.Data.DataRow>().Single(r => (string)r["costtype"] == "acquire");
        Assert.Equal(-1000m, acquireRow["Alternativ 1"]);

        Assert.Equal(4, LcDataSet.Create(project, "versionscompare").Tables.Count);
        Assert.Null(LcDataSet.Create(project, "nosuchset"));
    }

    [Fact]
    public void Postings_export_as_csv_with_a_header_of_property_names()
    {
        var version = TestProject.Version(CalculatedProject());

        var lines = LcPostingsUtils.ConvertToCsv(new[] { version.Results.PostingsLcc }, ";")
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        Assert.Equal(2, lines.Length);
        var header = lines[0].Split(';');
        Assert.DoesNotContain("AlternationIndex", header);
        var values = lines[1].Split(';');
        Assert.Equal("-1000", values[Array.IndexOf(header, "Acquire")]);
        Assert.Equal("-1500", values[Array.IndexOf(header, "NetPresentValue")]);
    }

    [Fact]
    public void Per_area_results_are_empty_before_the_version_is_calculated()
    {
        var version = TestProject.Version(TestProject.Load());

        Assert.Null(version.Results.NetpresentValuePerM2);
        Assert.Null(version.Results.AnnuityValuePerM2);
        Assert.Null(version.Results.CostByAreaPostings!.NetPresentValuePerM2);
    }
}
