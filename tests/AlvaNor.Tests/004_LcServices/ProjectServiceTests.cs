using System.IO;
using System.Linq;
using System.Xml.Linq;
using BaseDocumentsBundle;
using LcModel;
using LcServices;
using Typecodes;

namespace AlvaNor.Tests.LcServicesTests;

/// <summary>Opening, calculating and saving projects through LcProjectService, with the shipped documents.</summary>
public class ProjectServiceTests
{
    internal static LcProjectService NewService() => new(new LcDocumentService(), new TypecodeService());

    /// <summary>The project files that Templates.xml offers (the templates and the examples).</summary>
    public static TheoryData<string> ShippedProjects()
    {
        var data = new TheoryData<string>();
        foreach (var node in XDocument.Parse(Documents.GetResourceAsString("Templates.xml")).Descendants("node"))
            data.Add((string)node.Attribute("name")!);
        return data;
    }

    internal static LcProject Open(LcProjectService service, string bundleName)
    {
        Assert.Equal(LcServiceCode.Ok, service.LoadProjectFromBundle(bundleName));
        return service.PrepareLoadedProject(bundleName);
    }

    private static decimal[] NetPresentValues(LcProject project) =>
        project.Versions.Children.OfType<LcVersion>().Select(v => v.Results.PostingsLcc!.NetPresentValue).ToArray();

    [Theory]
    [MemberData(nameof(ShippedProjects))]
    public void Each_shipped_template_and_example_opens_as_a_calculated_project(string name)
    {
        var service = NewService();
        var project = Open(service, name);

        Assert.Same(project, service.Project);
        Assert.Empty(service.UnresolvedReferences);
        Assert.NotNull(project.CalulationService);
        var versions = project.Versions.Children.OfType<LcVersion>().ToList();
        Assert.NotEmpty(versions);
        Assert.All(versions, v => Assert.NotNull(v.Results.PostingsLcc));
        if (versions.Any(v => v.FlatRows.Any()))
            Assert.Contains(versions, v => v.Results.PostingsLcc!.NetPresentValue != 0m);
    }

    [Fact]
    public void A_saved_project_opens_again_to_the_same_values()
    {
        const string example = "Eksempel_kontorhus.lccxml";
        var service = NewService();
        var before = NetPresentValues(Open(service, example));
        var file = Path.Combine(Path.GetTempPath(), $"lcs-{Guid.NewGuid():N}.lccxml");
        try
        {
            Assert.Equal(LcServiceCode.Ok, service.SaveProjectToFile(file));
            Assert.Equal(LcServiceCode.Ok, service.UnloadProject());
            Assert.False(service.HasProject);

            Assert.Equal(LcServiceCode.Ok, service.LoadProjectFromFile(file));
            var after = NetPresentValues(service.PrepareLoadedProject(file));

            Assert.Equal(before, after);
            Assert.Contains(after, npv => npv != 0m);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Theory]
    [InlineData("3.2.0", ".lccxml")]
    [InlineData("2.1", ".xml")]
    public void A_project_from_an_older_version_is_upgraded_and_stamped_with_the_current_version(string generator, string extension)
    {
        var doc = XDocument.Parse(Documents.GetResourceAsString("Eksempel_kontorhus.lccxml"));
        doc.Root!.SetAttributeValue("generator", generator);
        var service = NewService();

        Assert.Equal(LcServiceCode.Ok, service.LoadProjectFromString(doc.ToString(), extension));
        var project = service.PrepareLoadedProject("old" + extension);

        Assert.Equal(LcConstants.AppVersion, project.Generator);
        Assert.Contains(NetPresentValues(project), npv => npv != 0m);
    }

    [Theory]
    [InlineData("", LcServiceCode.NoXml)]
    [InlineData("<project generator=\"99.0.0\"><versions /></project>", LcServiceCode.SelectedProjectIsNewer)]
    [InlineData("<project><versions>", LcServiceCode.UpdateProjectFailed)]
    public void A_project_that_cannot_be_opened_is_refused_with_its_code(string xml, LcServiceCode expected)
    {
        var service = NewService();

        Assert.Equal(expected, service.LoadProjectFromString(xml, ".lccxml"));
        Assert.False(service.HasProject);
    }

    [Fact]
    public void The_calculation_service_serves_postings_and_data_sets_of_the_latest_calculation()
    {
        var project = Open(NewService(), "Eksempel_kontorhus.lccxml");
        var calculation = project.CalulationService!;
        var versions = project.Versions.Children.OfType<LcVersion>().ToList();

        var npv = Assert.IsType<LcSelection>(Assert.Single(calculation.GetPostings("netpresentvalues")));
        Assert.Equal(versions.Select(v => v.Label), npv.RoundedPostings!.OfType<LccPostings>().Select(p => p.Name));
        Assert.Equal(versions.Count, calculation.GetPostings("costsbygroup").Count);

        var data = calculation.GetDataSet("versionscompare")!;
        Assert.NotEmpty(data.Tables);
        Assert.Same(data, calculation.GetDataSet("versionscompare"));
        Assert.All(data.Tables.Cast<System.Data.DataTable>().SelectMany(t => t.Columns.Cast<System.Data.DataColumn>()),
            c => Assert.DoesNotContain(c.ColumnName, n => "()[]/\\.".Contains(n)));

        // A new calculation drops what was served before.
        var postings = calculation.GetPostings("costsbygroup");
        Assert.Same(postings, calculation.GetPostings("costsbygroup"));
        project.CalculateProject();
        Assert.NotSame(data, calculation.GetDataSet("versionscompare"));
        Assert.NotSame(postings, calculation.GetPostings("costsbygroup"));
    }

    [Fact]
    public void An_edited_emission_factor_counts_in_the_recalculation_it_starts()
    {
        var project = Open(NewService(), "Eksempel_kontorhus.lccxml");
        project.RecalcScheduler = null;                        // recalculate as the edit bubbles up
        var version = project.Versions.Children.OfType<LcVersion>().First();
        version.ImpactScenario = "greentransition";

        var electricity = project.ImpactScenarios.GetChildByName("greentransition").GetChildByName("electricity");
        electricity.Children.First(v => v.Year == 10).GWP = 0.2m;

        Assert.Equal(146731.80m, version.Results.PostingsLca!.B6, 2);
    }

    [Fact]
    public void The_master_catalogue_serves_the_gwp_and_criteria_libraries_and_the_systems()
    {
        var service = NewService();

        Assert.Equal(new Guid("ecc56dad-b204-4eea-9a7b-4d7fe92d36b6"), service.GwpLibrary.UUID);
        Assert.Contains(service.GwpLibrary.Flats, f => f is LcModule);
        Assert.Contains(service.CriteriaLibrary.Flats, f => f is LcCriterion);
        Assert.NotNull(service.ShadowPriceSets.GetChildByName("noshadowprice"));
        Assert.NotNull(service.GetSystemByName("Codes"));
    }
}
