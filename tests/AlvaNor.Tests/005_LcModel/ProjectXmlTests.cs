using System.Linq;
using System.Xml.Linq;
using LcModel;

namespace AlvaNor.Tests.LcModelTests;

[Collection("LcModel")]
public class ProjectXmlTests
{
    [Fact]
    public void Lccxml_deserialises_into_the_node_tree_and_serialises_back()
    {
        var project = TestProject.Load();

        var row = TestProject.Row(project, "r1");
        var acquire = Assert.IsType<LcAcquire>(row.FirstChild);
        Assert.Equal(10m, acquire.Amount);
        Assert.Equal(30, acquire.Lifetime);
        Assert.IsType<LcMaintain>(acquire.Children[0]);
        Assert.Equal("acquiremaintainrestore", row.Type);
        Assert.Equal("cleaning", TestProject.Row(project, "r2").Type);
        Assert.NotNull(project.DevelopmentSets);

        var saved = XDocument.Parse(TestProject.Save(project));
        Assert.Equal("project", saved.Root!.Name.LocalName);
        var savedAcquire = saved.Descendants("acquire").Single();
        Assert.Equal("10", (string?)savedAcquire.Attribute("amount"));
        Assert.Single(saved.Descendants("cleaning"));

        var reloaded = TestProject.Load(saved.ToString());
        Assert.Equal(TestProject.Save(project), TestProject.Save(reloaded));
    }

    [Theory]
    [InlineData(typeof(LcAcquire), "acquire")]
    [InlineData(typeof(LcCleaning), "cleaning")]
    [InlineData(typeof(LcIncome), "income")]
    [InlineData(typeof(LcEndOfLife), "endoflife")]
    public void Leaf_rows_keep_their_element_name_and_cost_type(Type leafType, string name)
    {
        var row = new LcRow { Name = "r" };
        row.AddChild((LcNode)Activator.CreateInstance(leafType)!);

        var xml = XDocument.Parse(row.ToXmlString());

        Assert.Equal(name, xml.Root!.Elements().Single().Name.LocalName);
        Assert.Equal(name, row.FirstChild.CostType);
    }

    [Fact]
    public void A_local_cleaning_cost_is_saved_as_set_and_kept_on_reload()
    {
        var project = TestProject.Load(TestProject.Xml.Replace(
            """<cleaning name="c" amount="50" unitprice="2" frequency="4" />""",
            """<cleaning name="c" cleaningcost="100" frequency="4" />"""));

        var saved = TestProject.Save(project);
        Assert.Equal("100", (string?)XDocument.Parse(saved).Descendants("cleaning").Single().Attribute("cleaningcost"));
        Assert.Equal(400m, TestProject.Row(TestProject.Load(saved), "r2").FirstChild.CleaningCost);
    }

    [Fact]
    public void The_maintenance_calculation_type_is_saved_only_where_it_is_set()
    {
        var project = TestProject.Load(TestProject.Xml.Replace("""<version name="v1" """, """<version name="v1" buildingtype="plan1" """));

        var saved = XDocument.Parse(TestProject.Save(project));
        Assert.Equal("version", saved.Descendants().Single(e => e.Attribute("buildingtype") != null).Name.LocalName);
        var reloaded = TestProject.Load(saved.ToString());
        TestProject.Version(reloaded).MaintenanceCalculationType = null;
        Assert.Null(TestProject.Row(reloaded, "r1").FirstChild.MaintenanceCalculationType);
    }
}
