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
}
